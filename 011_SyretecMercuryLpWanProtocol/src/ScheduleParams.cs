namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Описание расписания тарификации
    /// <typeparam name="TScheduleValue">Тип значения расписания</typeparam>
    /// </summary>
    public struct ScheduleParams<TScheduleValue>
    {
        /// <summary>
        /// Расписание смены сезонов
        /// </summary>
        public ScheduleSeasonParams[] Seasons;

        /// <summary>
        /// Расписание смены недель
        /// </summary>
        public ScheduleWeekParams[] Weeks;

        /// <summary>
        /// Расписание смены дня
        /// </summary>
        public ScheduleDayParams<TScheduleValue>[] Days;

        /// <summary>
        /// Расписание специальных дней
        /// </summary>
        public ScheduleSpecialParams[] SpecialDays;
    }
}
