namespace Syretec.LpWan.Configurator.Options
{
    public class ConnectionOptions
    {
        /// <summary>
        /// Seconds, as the comment says; the session is reopened after this time if it stays open.
        /// </summary>
        public ushort Timeout { get; set; } = 30; //NIDD connection timeout. Переподключаться после Timeout если сессия открыта.
        public int CallbackWaitTimeout { get; set; } = 30; //Таймаут ожидания ответного сообщения.
        /// <summary>
        /// In seconds, like the other timeouts here.
        /// </summary>
        public byte KeepAliveInterval { get; set; } = 10; //sec Период отправки сообщения, если нет активности.
        public byte AnswerTimeout { get; set; } = 10; //Интервал ожидания ответного сообщения
        public byte CountTrySend { get; set; } = 2; //Количество попыток отправки.

        public int TransparentModeDuration { get; set; } = 300; //sec
        public int TransparentModeIdleTimeout { get; set; } = 15; //sec
        public int TransparentModeIdleTimeoutWaitAfter { get; set; } = 5; //sec
        /// <summary>
        /// Derived wait: with the defaults it is 15 + 5 = 20 seconds.
        /// </summary>
        public int TransparentModeWait => TransparentModeIdleTimeout + TransparentModeIdleTimeoutWaitAfter;

        public string ScefApiBaseUri { get; set; } = "https://m2m-manager.mts.ru/scef/v1/3gpp-nidd/v1";
        /// <summary>
        /// A byte caps this and the other Scef timeouts at 255.
        /// </summary>
        public byte ScefTimeout { get; set; } = 60;//NIDD connection timeout. Переподключаться после Timeout если сессия открыта.
        public byte ScefCountTrySend { get; set; } = 2; //Количество попыток отправки.
        public byte ScefAnswerTimeout { get; set; } = 60; //Интервал ожидания ответного сообщения
        public byte ScefWaitAfterReboot { get; set; } = 20; //sec
    }
}
