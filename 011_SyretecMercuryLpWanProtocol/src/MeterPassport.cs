using System;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Паспорт прибора
    /// </summary>
    public struct MeterPassport
    {
        /// <summary>
        /// Версия метрологической ПО
        /// </summary>
        public Version MetrologyVersion;

        /// <summary>
        /// Версия коммуникационного ПО
        /// </summary>
        public Version CommunicateVersion;

        /// <summary>
        /// Дата создания ПО
        /// </summary>
        public DateTime CreatedDate;

        /// <summary>
        /// Доступные для запроса архивы
        /// </summary>
        public ArchiveParams[] Archives;

        /// <summary>
        /// Доступные для чтения переменные
        /// </summary>
        public ValueType[] InstantValues;

        /// <summary>
        /// Доступные для записи переменные
        /// </summary>
        public ValueType[] WritableInstants;

        /// <summary>
        /// Параметры истории пасспорта
        /// </summary>
        public PassportParam[] Params;
    }
}
