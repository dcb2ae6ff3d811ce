namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры пакета для получения файла
    /// </summary>
    public struct FirmwareReceiveParams
    {
        /// <summary>
        /// Версия Dfu
        /// </summary>
        public byte DFUVersion;

        /// <summary>
        /// Тип пакета
        /// </summary>
        public FirmwareRequestType RequestType;

        /// <summary>
        /// Параметры ответа текущего состояния модуля
        /// </summary>
        public FU_STATE_RSP_Params FU_STATE_RSP;

        /// <summary>
        /// Параметры cписка подтверждений формата битовой карты о полученных пакетов
        /// </summary>        
        public FU_MISS_BITMAP_Params FU_MISS_BITMAP;

        /// <summary>
        /// Параметры списка пропущенных пакетов
        /// </summary>
        public FU_MISS_LIST_Params FU_MISS_LIST;

        /// <summary>
        /// Параметры ответа на запрос информации от устройства
        /// </summary>
        public FU_INFO_RSP_Params FU_INFO_RSP;

        /// <summary>
        /// Класс параметров ответа текущего состояния модуля
        /// </summary>
        public struct FU_STATE_RSP_Params
        {
            /// <summary>
            /// Состояние прибора
            /// </summary>
            public DFUStatus Status;

            /// <summary>
            /// CRC32 контрольная сумма файла
            /// </summary>
            public uint FileCRC;

            /// <summary>
            /// Число принятых пакетов
            /// </summary>
            public uint ReceivedPagesCount;

            /// <summary>
            /// Последний код ошибки
            /// </summary>
            public uint uStatus;

            /// <summary>
            /// Тип ошибки
            /// </summary>
            public DFUError ErrorCode;

            /// <summary>
            /// Состояние прибора
            /// </summary>
            public enum DFUStatus
            {
                /// <summary>
                /// Status values are implicit and count up from 0, so IDLE = 0 and EXCEPTION = 5.
                /// Their position fixes the number that is stored, so append new states at the end
                /// and never reorder them. A default-initialised FU_STATE_RSP_Params reads as IDLE.
                /// </summary>
                IDLE,
                RECEIVING,
                COMPLETE,
                COUNTDOWN,
                UPGRADE,
                /// <summary>
                /// Value 5. When the status is EXCEPTION, ErrorCode gives the error kind.
                /// </summary>
                EXCEPTION,
            }

            /// <summary>
            /// Тип ошибки
            /// </summary>
            public enum DFUError
            {
                /// <summary>
                /// Error kinds also count up from 0, so a default-initialised struct reads as
                /// UNKNOWN. Only insert or reorder members if the numbers on the wire change to
                /// match.
                /// </summary>
                UNKNOWN,
                PROTOCOL,
                CRC,
                FW_IMAGE,
                CRYPTO_SIGN,
                /// <summary>
                /// Value 5, the last member. Compare with SafetyTimer, which FU_EXEC_REQ_Params
                /// gives in seconds.
                /// </summary>
                SAFETY_TIMER_EXPIRED,
            }
        }

        /// <summary>
        /// Класс cписка подтверждений формата битовой карты о полученных пакетов
        /// </summary>
        public struct FU_MISS_BITMAP_Params
        {
            /// <summary>
            /// Число принятых пакетов
            /// </summary>
            public uint ReceivedPagesCount;

            /// <summary>
            /// Индекс от которого начинается битовая карта
            /// </summary>
            public uint PageIndex;

            /// <summary>
            /// Битовая карта отсутствующих/присутствующих сегментов
            /// </summary>
            public byte[] BitMask;
        }

        /// <summary>
        /// Класс списка пропущенных пакетов
        /// </summary>
        public struct FU_MISS_LIST_Params
        {
            /// <summary>
            /// Число принятых пакетов
            /// </summary>
            public uint ReceivedPagesCount;

            /// <summary>
            /// Массив пропущенных пакетов
            /// </summary>
            public uint[] PagesNumbers;
        }

        /// <summary>
        /// Класс параметров ответа на запрос информации от устройства
        /// </summary>
        public struct FU_INFO_RSP_Params
        {
            /// <summary>
            /// One entry per returned parameter. Each Data array is raw bytes whose layout depends
            /// on ParameterId. The array may be null in a default-initialised struct, so check it
            /// before iterating.
            /// </summary>
            public FU_INFO_RSP_Params_Item[] Answer;

            /// <summary>
            /// Параметр
            /// </summary>
            public struct FU_INFO_RSP_Params_Item
            {
                /// <summary>
                /// Код параметра
                /// </summary>
                public Info_Parameter ParameterId;

                /// <summary>
                /// Данные параметра
                /// </summary>
                public byte[] Data;

                /// <summary>
                /// Информационные параметры
                /// </summary>
                public enum Info_Parameter
                {
                    /// <summary>
                    /// These values are assigned explicitly and are separate from the implicit
                    /// numbering of the enums above. They pair with the ids sent in
                    /// FU_INFO_REQ_Params.InfoParamsIds.
                    /// </summary>
                    VENDOR_ID = 0,
                    MODEL_ID = 1,
                    MODULE_FW_VERSION = 2,
                    /// <summary>
                    /// This is a second module firmware version entry, distinct from
                    /// MODULE_FW_VERSION.
                    /// </summary>
                    MODULE_FW_VERSION2 = 3,
                    METER_FW_VERSION = 4
                }
            }
        }
    }
}
