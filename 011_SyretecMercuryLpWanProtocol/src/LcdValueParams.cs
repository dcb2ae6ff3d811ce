namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры для получения значения с индикатора
    /// </summary>
    public struct LcdValueParams
    {
        /// <summary>
        /// Тип значения
        /// </summary>
        public ValueType ValueType;

        /// <summary>
        /// Номер тарифа 0..6(общий тариф), 0..3 (T1...T4), 12 - сумма тарифов
        /// </summary>
        public byte TariffNumber;
    }
}
