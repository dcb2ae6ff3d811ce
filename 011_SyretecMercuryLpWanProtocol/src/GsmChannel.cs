namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры GSM модема
    /// </summary>
    public struct GsmChannel
    {
        /// <summary>
        /// Тип модема
        /// </summary>
        public CommChannelType ChannelType;

        /// <summary>
        /// Назначение модема
        /// </summary>
        public CommChannelKind ChannelKind;

        /// <summary>
        /// Таймаут ожидания возврата от второстепенного к основному каналу связи. Значения - "Cекунды"
        /// </summary>
        public ushort ReturnToMainTimeout;

        /// <summary>
        /// Точка доступа APN
        /// </summary>
        public string Apn;

        /// <summary>
        /// Имя пользователя для APN
        /// </summary>
        public string ApnUser;

        /// <summary>
        /// Пароль пользователя для APN
        /// </summary>
        public string ApnPassword;

        /// <summary>
        /// PIN-код
        /// </summary>
        public string PinCode;

        /// <summary>
        /// Адрес NTP сервера
        /// </summary>
        public string NtpServer;

        /// <summary>
        /// NTP порт
        /// </summary>
        public ushort NtpPort;

        /// <summary>
        /// Частота синхронизации с NTP сервером
        /// </summary>
        public ushort NtpPeriod;
    }
}
