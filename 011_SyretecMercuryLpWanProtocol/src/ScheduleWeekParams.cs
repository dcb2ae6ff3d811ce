namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры недели 
    /// </summary>
    public struct ScheduleWeekParams
    {
        /// <summary>
        /// Идентификатор недели
        /// </summary>
        public byte WeekId;

        /// <summary>
        /// Список идентификаторов дней
        /// </summary>
        public byte[] DayIds;
    }
}
