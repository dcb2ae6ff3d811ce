namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры сессии LPWan
    /// </summary>
    public struct PackageParams
    {
        /// <summary>
        /// Тип прибора учета
        /// </summary>
        public MeterType MeterType;

        /// <summary>
        /// Серийный номер прибора
        /// </summary>
        public string SerialNumber;

        /// <summary>
        /// Дополнительные параметры
        /// </summary>
        public PackageOptions PackageOptions;

        /// <summary>
        /// Номер команды
        /// </summary>
        public byte CommandNumber;

        /// <summary>
        /// Номер пакета в сессии
        /// </summary>
        public byte PackageNumber;

        /// <summary>
        /// Пакет данных
        /// </summary>
        public byte[] PackageData;
    }
}
