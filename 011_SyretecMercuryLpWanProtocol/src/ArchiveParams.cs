using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры чтения архива
    /// </summary>
    public struct ArchiveParams
    {
        /// <summary>
        /// Интервал
        /// </summary>
        public Period Period;


        /// <summary>
        /// Сдвиг в интервалах
        /// </summary>
        public Period Offset;


        /// <summary>
        /// Тип данных
        /// </summary>
        public ArchiveDataType DataType;


        /// <summary>
        /// Тип хранения
        /// </summary>
        public ArchiveDataStore DataStore;


        /// <summary>
        /// Типы значений
        /// </summary>
        public ValueType[] ValueTypes;
    }
}
