using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Тип протоколов прибора учета
    /// </summary>
    public enum MeterProtocol
    {
        /// <summary>
        /// No
        /// </summary>
        [Settings("None")]
        None = 0,

        /// <summary>
        /// Mercury 1 Phase
        /// </summary>
        [Settings("Mercury1Phase")]
        Mercury1Phase = 1,

        /// <summary>
        /// Mercury 3 Phase
        /// </summary>
        [Settings("Mercury3Phase")]
        Mercury3Phase = 2,

        /// <summary>
        /// Protocol Spodes
        /// </summary>
        [Settings("Spodes")]
        Spodes = 3
    }
}
