using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Состояние PUSH
    /// </summary>
    public enum PushState
    {
        /// <summary>
        /// Неопределенно
        /// </summary>
        [Settings("None")]
        None = 0,

        /// <summary>
        /// Включен
        /// </summary>
        [Settings("Push data enabled")]
        Enabled = 1,

        /// <summary>
        /// Выключен
        /// </summary>
        [Settings("Push data disabled")]
        Disabled = 2,
    }
}
