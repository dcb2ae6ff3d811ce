namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры специальных дней
    /// </summary>
    public struct ScheduleSpecialParams
    {
        /// <summary>
        /// Месяц
        /// </summary>
        public byte Month;

        /// <summary>
        /// День
        /// </summary>
        public byte Day;

        /// <summary>
        /// Идентификатор дня
        /// </summary>
        public byte DayId;
    }
}
