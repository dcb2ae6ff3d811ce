using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Состояние нагрузки
    /// </summary>
    public enum LoadState
    {
        /// None
        [Settings("None")]
        None = 0,
        /// Нагруза подключена
        [Settings("LoadOn")]
        LoadOn = 1,
        /// Нагруза отключена
        [Settings("LoadOff")]
        LoadOff = 2
    }
}
