using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Типы пакетов для передачи файла
    /// </summary>
    public enum FirmwareRequestType
    {
        /// <summary>
        /// Запрос на инициализацию
        /// </summary>
        [Settings("InitRequest")]
        FU_INIT_REQ = 0,

        /// <summary>
        /// Запрос на исполнение загрузки
        /// </summary>
        [Settings("ExecuteRequest")]
        FU_EXEC_REQ = 1,

        /// <summary>
        /// Запрос на подтверждение
        /// </summary>
        [Settings("ConfirmRequest")]
        FU_CONFIRM_REQ = 2,

        /// <summary>
        /// Запрос состояния
        /// </summary>
        [Settings("StateRequest")]
        FU_STATE_REQ = 3,

        /// <summary>
        /// Запрос на аварийное завершение сессии загрузки
        /// </summary>
        [Settings("KillRequest")]
        FU_KILL_REQ = 4,

        /// <summary>
        /// Ответ текущего состояния модуля
        /// </summary>
        [Settings("StateResponce")]
        FU_STATE_RSP = 5,

        /// <summary>
        /// Пересылка части данных
        /// </summary>
        [Settings("DataTransfer")]
        FU_DATA = 6,

        /// <summary>
        /// Запрос недостающих пакетов
        /// </summary>
        [Settings("MissRequest")]
        FU_MISS_REQ = 7,

        /// <summary>
        /// Описывающий состав файла
        /// </summary>
        [Settings("Bitmap")]
        FU_MISS_BITMAP = 8,

        /// <summary>
        /// Список пропущенных клиентом пакетов
        /// </summary>
        [Settings("MissList")]
        FU_MISS_LIST = 9,

        /// <summary>
        /// Запрос дополнительной информации об устройстве
        /// </summary>
        [Settings("InfoRequest")]
        FU_INFO_REQ = 10,

        /// <summary>
        /// Ответ на запрос дополнительной информации об устройстве
        /// </summary>
        [Settings("InfoResponce")]
        FU_INFO_RSP = 11
    }
}
