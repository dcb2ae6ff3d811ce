using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Типы журналов
    /// </summary>
    public enum JournalType
    {
        /// <summary>
        /// None
        /// </summary>
        [Settings("None")]
        None = 0,

        /// <summary>
        /// Журнал по напряжению
        /// </summary>
        [Settings("Voltage")]
        Voltage = 1,

        /// <summary>
        /// Журнал по току
        /// </summary>
        [Settings("Current")]
        Current = 2,

        /// <summary>
        /// Журнал по питанию
        /// </summary>
        [Settings("PowerSupply")]
        PowerSupply = 3,

        /// <summary>
        /// Журнал по конфигурации
        /// </summary>
        [Settings("Configuration")]
        Configuration = 4,

        /// <summary>
        /// Журнал по внешним воздействиям
        /// </summary>
        [Settings("External")]
        External = 5,

        /// <summary>
        /// Журнал по коммуникациям
        /// </summary>
        [Settings("Communication")]
        Communication = 6,

        /// <summary>
        /// Журнал по доступу
        /// </summary>
        [Settings("Access")]
        Access = 7,

        /// <summary>
        /// Журнал самодиагностики
        /// </summary>
        [Settings("SelfTest")]
        SelfTest = 8,

        /// <summary>
        /// Журнал событий реактивной мощности
        /// </summary>
        [Settings("ReactivePower")]
        ReactivePower = 9,

        /// <summary>
        /// Журнал событий, специфичных для Меркурия
        /// </summary>
        [Settings("SpecificMercury")]
        SpecificMercury = 10
    }
}
