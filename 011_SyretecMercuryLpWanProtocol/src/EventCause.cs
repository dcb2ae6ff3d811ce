using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Причина передачи информации о событии
    /// </summary>
    public enum EventCause
    {

        /// <summary>
        /// Zero is the default cause and means no cause was given.
        /// </summary>
        [Settings("None")]
        None = 0,


        /// <summary>
        /// Периодическая передача состояния
        /// </summary>
        [Settings("Periodic")]
        Periodic = 1,


        /// <summary>
        /// Очередной сеанс приема-передачи
        /// </summary>
        [Settings("Realtime")]
        Realtime = 2,


        /// <summary>
        /// Команда получена с ответом
        /// </summary>
        [Settings("Response")]
        Response = 3
    }
}
