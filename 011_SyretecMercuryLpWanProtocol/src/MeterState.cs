using System;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Биты состояния прибора учета
    /// </summary>
    [Flags]
    public enum MeterState
    {
        /// <summary>
        /// Отсутствует
        /// </summary>
        [Settings("None")]
        None = 0x0000,

        /// <summary>
        /// Ошибка подсистемы измерений
        /// </summary>
        [Settings("ErrorMeasureUnit")]
        ErrorMeasureUnit = 0x0001,

        /// <summary>
        /// Ошибка подсистемы вычислений
        /// </summary>
        [Settings("ErrorComputeUnit")]
        ErrorComputeUnit = 0x0002,

        /// <summary>
        /// Ошибка часов реального времени
        /// </summary>
        [Settings("ErrorRealTimeClock")]
        ErrorRealTimeClock = 0x0004,

        /// <summary>
        /// Ошибка подсистемы питания
        /// </summary>
        [Settings("ErrorPowerSupply")]
        ErrorPowerSupply = 0x0008,

        /// <summary>
        /// Ошибка ЖКИ индикатора
        /// </summary>
        [Settings("ErrorDisplay")]
        ErrorDisplay = 0x0010,

        /// <summary>
        /// Ошибка памяти
        /// </summary>
        [Settings("ErrorMemory")]
        ErrorMemory = 0x0020,

        /// <summary>
        /// Низкое напряжение батарейки
        /// </summary>
        [Settings("BatteryLow")]
        BatteryLow = 0x0040,

        /// <summary>
        /// Ошибка связи
        /// </summary>
        [Settings("ErrorCommunication")]
        ErrorCommunication = 0x0080,

        /// <summary>
        /// Высокая нагрузка
        /// </summary>
        [Settings("DayTrafficHigh")]
        DayTrafficHigh = 0x0100,
    }
}
