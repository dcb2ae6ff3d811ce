namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры сезона
    /// </summary>
    public struct ScheduleSeasonParams
    {
        /// <summary>
        /// Месяц смены сезона
        /// </summary>
        public byte Month;

        /// <summary>
        /// День смены сезона
        /// </summary>
        public byte Day;

        /// <summary>
        /// Идентификатор недели
        /// </summary>
        public byte WeekId;
    }
}
