using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры данных каналов передачи данных
    /// </summary>
    public struct DataChannelParams2
    {
        /// <summary>
        /// Протокол
        /// </summary>
        public DataChannelProtocol Protocol;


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


        /// <summary>
        /// Настройки
        /// </summary>
        public DataChannelSettings Settings;
    


        /// <summary>
        /// Таймаут отправки подтверждения
        /// </summary>
        public byte AckTimeout;


        /// <summary>
        /// Кол-во попыток отправки подтверждения
        /// </summary>
        public byte AckTryCount;
    }
}
