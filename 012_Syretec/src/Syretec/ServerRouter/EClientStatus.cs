namespace Syretec.ServerRouter
{
    /// <summary>
    ///     Статус клиента
    /// </summary>
    public enum EClientStatus
    {
        /// <summary>
        /// Marks a status not yet known; it is the only negative value.
        /// </summary>
        Unknown = -1,

        /// <summary>
        ///     Ждем подключения клиента
        /// </summary>
        WaitConnection = 0,
        /// <summary>
        ///     клиент подключен
        /// </summary>
        Connected = 1,
        /// <summary>
        ///     идет передача данных
        /// </summary>
        Transmitting = 2,
        /// <summary>
        ///     Ошибка
        /// </summary>
        Error = 3,
        /// <summary>
        ///     порт клиента готов принимать подключения
        /// </summary>
        Ready = 4,
        /// <summary>
        ///     порт клиента остановлен
        /// </summary>
        Stopped = 5
    }
}
