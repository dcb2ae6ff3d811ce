using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Типы синхронизации времени
    /// </summary>
    public enum TimeSyncType
    {
        /// <summary>
        /// Неопределенно
        /// </summary>
        [Settings("None")]
        None = 0,
        /// <summary>
        /// Ручная/аппаратная
        /// </summary>
        [Settings("Manual")]
        Manual = 1,
        /// <summary>
        /// NTP 
        /// </summary>
        [Settings("Ntp")]
        Ntp = 2
    }
}
