using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Состояние подключения проводами
    /// </summary>
    public enum ConnectState
    {
        /// <summary>
        /// Zero means no state. 1 means connecting, 2 means connected, and 3 means failed.
        /// </summary>
        [Settings("None")]
        None = 0,

        /// <summary>
        /// Подключение
        /// </summary>
        [Settings("Init")]
        Init = 1,

        /// <summary>
        /// Подключено успешно
        /// </summary>
        [Settings("Success")]
        Success = 2,

        /// <summary>
        /// Ошибка подключения
        /// </summary>
        [Settings("Error")]
        Error = 3
    }
}
