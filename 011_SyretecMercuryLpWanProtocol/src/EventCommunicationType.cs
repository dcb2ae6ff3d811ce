using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Сеанс связи
    /// </summary>
    public enum EventCommunicationType
    {
        /// <summary>
        /// Zero means no connection event, which is also the default value of the enum.
        /// </summary>
        [Settings("None")]

        None = 0,

        /// <summary>
        /// Завершение сеанса связи
        /// </summary>

        [Settings("Connection - end")]
        ConnectionEnd = 1,

        /// <summary>
        /// Начало сеанса связи
        /// </summary>
        [Settings("Connection - start")]
        ConnectionStart = 2

    }
}
