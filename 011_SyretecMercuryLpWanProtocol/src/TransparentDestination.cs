using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Получатель прозрачной команды
    /// </summary>
    public enum TransparentDestination
    {
        /// <summary>
        /// No
        /// </summary>
        [Settings("None")]
        None = 0,

        /// <summary>
        /// To Meter
        /// </summary>
        [Settings("Meter")]
        Meter = 1,

        /// <summary>
        /// To Modem
        /// </summary>
        [Settings("Modem")]
        Modem = 2,

        /// <summary>
        /// To Remote Display
        /// </summary>
        [Settings("RemoteDisplay")]
        RemoteDisplay = 3
    }
}
