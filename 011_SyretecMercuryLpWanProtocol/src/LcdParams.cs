namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры ЖКИ индикатора
    /// </summary>
    public struct LcdParams
    {
        /// <summary>
        /// Отображаемые параметры с основного ЖКИ индикатора 
        /// </summary>
        public LcdValueParams[] CurrentValues;

        /// <summary>
        /// Все параметры ЖКИ индикатора
        /// </summary>
        public LcdValueParams[] AllValues;
    }
}
