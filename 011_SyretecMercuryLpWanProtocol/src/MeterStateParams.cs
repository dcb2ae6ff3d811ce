using System;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры состояния прибора учета
    /// </summary>
    public struct MeterStateParams
    {
        /// <summary>
        /// Биты состояния
        /// </summary>
        public MeterState State;

        /// <summary>
        /// Текущий тариф
        /// </summary>
        public byte CurrentTariff;

        /// <summary>
        /// Дата последней конфигурации
        /// </summary>
        public DateTime LastConfig;

        /// <summary>
        /// Способ синхронизации времени
        /// </summary>
        public TimeSyncType TimeSyncType;

        /// <summary>
        /// Дата последней синхронизации
        /// </summary>
        public DateTime LastSyncTime;
    }
}
