namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры смены часов на летнее/зимнее время
    /// </summary>
    public struct DstParams
    {
        /// <summary>
        /// Месяц
        /// </summary>
        public byte Month;

        /// <summary>
        /// День
        /// </summary>
        public DayParams DayParams;
        
        /// <summary>
        /// Час
        /// </summary>
        public byte Hour;

        /// <summary>
        /// Минуты
        /// </summary>
        public byte Minute;
    }
}
