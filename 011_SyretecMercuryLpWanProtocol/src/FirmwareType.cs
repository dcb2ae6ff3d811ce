using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Типы загружаемых модулей
    /// </summary>
    public enum FirmwareType
    {
        /// <summary>
        /// No
        /// </summary>
        [Settings("None")]
        None = 0,

        /// <summary>
        /// Модуль измерений
        /// </summary>
        [Settings("Metrology")]
        Metrology = 1,

        /// <summary>
        /// Модуль связи
        /// </summary>
        [Settings("Communication")]
        Communication = 2
    }
}
