using System;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Значение в архиве
    /// </summary>
    public struct ArchiveValue
    {
        /// <summary>
        /// Метка времени
        /// </summary>
        public DateTime Time;


        /// <summary>
        /// Тип значения
        /// </summary>
        public ValueType ValueType;


        /// <summary>
        /// Качество
        /// </summary>
        public ValueQuality Quality;


        /// <summary>
        /// Значения по тарифам
        /// </summary>
        public double[] Values;
    }
}
