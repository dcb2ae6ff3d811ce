using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Тип коммуникационного канала
    /// </summary>
    public enum CommChannelType
    {
        /// <summary>
        /// Zero shows as uncertain. Only 1, the main channel, and 2, the reserve channel, name a
        /// real channel.
        /// </summary>
        [Settings("Uncertain")]
        None = 0,

        /// <summary>
        /// Основной
        /// </summary>
        [Settings("Main")]
        Main = 1,

        /// <summary>
        /// Резервный
        /// </summary>
        [Settings("Reserve")]
        Reserve = 2
    }
}
