using System;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры интервала
    /// </summary>
    public struct Period
    {
        /// <summary>
        /// Тип интервала
        /// </summary>
        public PeriodType Type;

        /// <summary>
        /// Значение интервала
        /// </summary>
        public ushort Value;
    }
}
