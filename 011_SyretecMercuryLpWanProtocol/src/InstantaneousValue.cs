namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры мгновенного снимка
    /// </summary>
    public struct InstantaneousValue
    {
        /// <summary>
        /// Тип запрашиваемого/возвращаемого значения
        /// </summary>
        public ValueType ValueType;

        /// <summary>
        /// Массив значений
        /// </summary>
        public double[] Values;
    }
}
