namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры пакета для передачи файла
    /// </summary>
    public struct FirmwareDataParams
    {
        /// <summary>
        /// Версия Dfu
        /// </summary>
        public byte DFUVersion;

        /// <summary>
        /// Ответ на пакет нужен
        /// </summary>
        public bool AnswerRequired;

        /// <summary>
        /// Тип пакета
        /// </summary>
        public FirmwareRequestType RequestType;

        /// <summary>
        /// Параметры запроса на инициализацию
        /// </summary>
        public FU_INIT_REQ_Params FU_INIT_REQ;

        /// <summary>
        /// Параметры запроса на запуск перезагрузки
        /// </summary>
        public FU_EXEC_REQ_Params FU_EXEC_REQ;

        /// <summary>
        /// Параметры передачи данных
        /// </summary>
        public FU_DATA_Params FU_DATA;

        /// <summary>
        /// Параметры запроса недостающих пакетов
        /// </summary>
        public FU_MISS_REQ_Params FU_MISS_REQ;

        /// <summary>
        /// Параметры запроса информации устройства
        /// </summary>
        public FU_INFO_REQ_Params FU_INFO_REQ;

        /// <summary>
        /// Класс параметров запроса на инициализацию
        /// </summary>
        public struct FU_INIT_REQ_Params
        {
            /// <summary>
            /// Размер страниц
            /// </summary>
            public FwPageSize PageSize;

            /// <summary>
            /// Размер файла
            /// </summary>
            public uint FileSize;

            /// <summary>
            /// CRC32 контрольная сумма файла
            /// </summary>
            public uint FileCRC;

            /// <summary>
            /// Резерв
            /// </summary>
            public ushort Reserve;

            /// <summary>
            /// Размер страницы
            /// </summary>
            public enum FwPageSize
            {
                /// <summary>
                /// Members carry implicit values from 0 (PAGESIZE_32 = 0 up to PAGESIZE_8192 = 9),
                /// so the stored number is an index, not a byte count. Reordering or inserting a
                /// member shifts every later value. PAGESIZE_192 breaks the doubling pattern, so
                /// the byte size cannot be computed as a power of two from the index; map each
                /// member explicitly instead.
                /// </summary>
                PAGESIZE_32,
                /// <summary>
                /// Value 1. Each following member is one higher than the one before it.
                /// </summary>
                PAGESIZE_64,
                PAGESIZE_128,
                PAGESIZE_192,
                PAGESIZE_256,
                PAGESIZE_512,
                /// <summary>
                /// Value 6. Kept in ascending order of size, like all members here.
                /// </summary>
                PAGESIZE_1024,
                PAGESIZE_2048,
                PAGESIZE_4096,
                /// <summary>
                /// Value 9, the highest index. A received value above 9 has no named member, but an
                /// enum cast will still accept it.
                /// </summary>
                PAGESIZE_8192,
            }
        }

        /// <summary>
        /// Класс запроса на запуск перезагрузки
        /// </summary>
        public struct FU_EXEC_REQ_Params
        {
            /// <summary>
            /// Таймаут ожидания перезагрузки устройства, указанного в таблице B второго протокола(при наличии)
            /// </summary>
            public ushort RestartTimer;

            /// <summary>
            /// Таймаут защиты, в секундах
            /// </summary>
            public ushort SafetyTimer;
        }

        /// <summary>
        /// Класс параметров передачи данных
        /// </summary>
        public struct FU_DATA_Params
        {
            /// <summary>
            /// Порядковый номер пакета
            /// </summary>
            public uint PageIndex;

            /// <summary>
            /// Данные пакета
            /// </summary>
            public byte[] PageData;
        }

        /// <summary>
        /// Класс параметров запроса пропущенных пакетов
        /// </summary>
        public struct FU_MISS_REQ_Params
        {
            /// <summary>
            /// Порядковый номер страницы(индекс массива пакетов)
            /// </summary>
            public uint PageIndex;
        }

        /// <summary>
        /// Класс параметров запроса информации устройства
        /// </summary>
        public struct FU_INFO_REQ_Params
        {
            /// <summary>
            /// Массив идентификаторов параметров, информацию о которых необходимо получить
            /// </summary>
            public byte[] InfoParamsIds;
        }
    }
}
