namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры дня смены летнего/зимнего времени
    /// </summary>
    public struct DayParams
    {
        /// <summary>
        /// Тип дня
        /// </summary> 
        public DayType DayType;


        /// <summary>
        /// День месяца
        /// </summary> 
        public byte DayOfMonth;


        /// <summary>
        /// Недели
        /// </summary> 
        public byte Week;


        /// <summary>
        /// День недели
        /// </summary> 
        public byte DayOfWeek;
    }
}
