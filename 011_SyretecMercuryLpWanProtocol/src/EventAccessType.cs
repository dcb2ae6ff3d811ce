using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Обращения к счётчику
    /// </summary>
    public enum EventAccessType
    {

        /// <summary>
        /// Zero marks the absence of an access event, so a default value reads as no event.
        /// </summary>
        [Settings("None")]
        None = 0,


        /// <summary>
        /// Несанкционированный доступ
        /// </summary>
        [Settings("Unauthorized access")]
        UnauthorizedAccess = 1,


        /// <summary>
        /// Нарушение требований протокола
        /// </summary>
        [Settings("Violation of protocol requirements")]
        ViolateRequire = 2
    }
}
