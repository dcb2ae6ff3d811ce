using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Тип интервала
    /// </summary>
    public enum PeriodType
    {
        /// <summary>
        /// None
        /// </summary>
        [Settings("None")]
        None = 0,
        /// <summary>
        /// Milliseconds
        /// </summary>
        [Settings("Milliseconds")]
        Milliseconds = 1,

        /// <summary>
        /// Seconds
        /// </summary>
        [Settings("Seconds")]
        Seconds = 2,

        /// <summary>
        /// Minutes
        /// </summary>
        [Settings("Minutes")]
        Minutes = 3,

        /// <summary>
        /// Hours
        /// </summary>
        [Settings("Hours")]
        Hours = 4,

        /// <summary>
        /// Days
        /// </summary>
        [Settings("Days")]
        Days = 5,

        /// <summary>
        /// Months
        /// </summary>
        [Settings("Months")]
        Months = 6,

        /// <summary>
        /// Years
        /// </summary>
        [Settings("Years")]
        Years = 7
    }
}
