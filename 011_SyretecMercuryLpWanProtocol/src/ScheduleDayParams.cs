namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры дня
    /// </summary>
    public struct ScheduleDayParams<TScheduleValue>
    {
        /// <summary>
        /// Идентификатор дня
        /// </summary>
        public byte DayId;

        /// <summary>
        /// Час
        /// </summary>
        public byte Hour;

        /// <summary>
        /// Минуты
        /// </summary>
        public byte Minute;

        /// <summary>
        /// Значение по заданному расписанию
        /// </summary>
        public TScheduleValue ScheduleValue;
    }
}
