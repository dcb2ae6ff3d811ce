namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры состояния нагрузки прибора учета
    /// </summary>
    public struct LoadStateParams
    {
        /// <summary>
        /// Состояние нагрузки
        /// </summary>
        public LoadState LoadState;

        /// <summary>
        /// Номер реле
        /// </summary>
        public byte RelayNumber;
    }
}
