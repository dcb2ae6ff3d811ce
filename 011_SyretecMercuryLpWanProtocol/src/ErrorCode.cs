using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Код ошибки
    /// </summary>
    public enum ErrorCode
    { 
        
        /// <summary>
        /// Zero means success, so a default-initialised reply header always reads as no error. The
        /// numeric values are carried in replies, so existing members must keep their numbers.
        /// </summary>
        [Settings("NoError")]

        NoError = 0,


        /// <summary>
        /// A general failure code, used when no more specific code from the rest of this list
        /// applies.
        /// </summary>
        [Settings("Error")]
        Error = 1,

        /// <summary>
        /// Неизвестная команда
        /// </summary>

        [Settings("UnknownCommand")]
        UnknownCommand = 2,

        /// <summary>
        /// Неправильный формат команды
        /// </summary>

        [Settings("IncorrectCommandFormat")]
        IncorrectCommandFormat = 3,

        /// <summary>
        /// Неправильные значения параметров команды
        /// </summary>

        [Settings("IncorrectCommandParams")]
        IncorrectCommandParams = 4,

        /// <summary>
        /// Ошибка измерительного органа
        /// </summary>

        [Settings("ErrorMeasureUnit")]
        ErrorMeasureUnit = 5,

        /// <summary>
        /// Ошибка вычислительного органа
        /// </summary>

        [Settings("ErrorComputeUnit")]
        ErrorComputeUnit = 6,

        /// <summary>
        /// Ошибка часов
        /// </summary>

        [Settings("ErrorRealTimeClock")]
        ErrorRealTimeClock = 7,

        /// <summary>
        /// Ошибка источника питания счетчика
        /// </summary>

        [Settings("ErrorPowerSupply")]
        ErrorPowerSupply = 8,

        /// <summary>
        /// Ошибка дисплея
        /// </summary>

        [Settings("ErrorDisplay")]
        ErrorDisplay = 9,

        /// <summary>
        /// Ошибка памяти
        /// </summary>

        [Settings("ErrorMemory")]
        ErrorMemory = 10,

        /// <summary>
        /// Ошибка линии связи
        /// </summary>

        [Settings("ErrorMeterChannel")]
        ErrorMeterChannel = 11,

        /// <summary>
        /// Последовательное оборудование не отвечает
        /// </summary>

        [Settings("ErrorMeterNoResponse")]
        ErrorMeterNoResponse = 12,

        /// <summary>
        /// Последовательное оборудование отвечает неверно
        /// </summary>

        [Settings("ErrorMeterIncorrectResponse")]
        ErrorMeterIncorrectResponse = 13,

        /// <summary>
        /// Команда не поддерживается счётчиком
        /// </summary>

        [Settings("ErrorNotSupport")]
        ErrorNotSupport = 14,

        /// <summary>
        /// Неправильное прошивка
        /// </summary>

        [Settings("IncorrectFirmware")]
        IncorrectFirmware = 15,

        /// <summary>
        /// Неправильный пароль
        /// </summary>

        [Settings("IncorrectPassword")]
        IncorrectPassword = 16,


        /// <summary>
        /// Доступ для записи запрещен
        /// </summary>
        [Settings("WriteDenied")]
        WriteDenied = 17,


        /// <summary>
        /// Доступ запрещен
        /// </summary>
        [Settings("AccessDenied")]
        AccessDenied = 18,

        /// <summary>
        /// Ошибка временного канала
        /// </summary>
        [Settings("ErrorWriteTimeChannel")]
        ErrorWriteTimeChannel = 19,


        /// <summary>
        /// Максимальный сдвиг времени не достигнут
        /// </summary>
        [Settings("ErrorWriteTimeShiftMax")]
        ErrorWriteTimeShiftMax = 20
    }
}
