using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Тип дня
    /// </summary>
    public enum DayType
    {
        /// <summary>
        /// Zero means no day type. It selects which fields of DayParams describe the day.
        /// </summary>
        [Settings("None")]

        None = 0,

        /// <summary>
        /// День месяца, недели
        /// </summary>

        [Settings("Day of month")]
        DayOfMonth = 1,

        /// <summary>
        /// День недели
        /// </summary>

        [Settings("Day of week")]
        DayOfWeek = 2
    }
}
