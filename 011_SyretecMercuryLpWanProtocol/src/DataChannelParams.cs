using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры данных каналов передачи данных 
    /// </summary>
    public struct DataChannelParams
    {
        /// <summary>
        /// Точка доступа
        /// </summary>
        public string Apn;


        /// <summary>
        /// Адрес
        /// </summary>
        public string Address;


        /// <summary>
        /// Порт
        /// </summary>
        public ushort Port;


        /// <summary>
        /// Интервал опроса состояния счётчика (для мониторинга событий)
        /// </summary>
        public Period MeterStatePeriod;
    }
}
