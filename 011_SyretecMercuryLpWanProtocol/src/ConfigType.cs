using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Тип конфигурации
    /// </summary>
    public enum ConfigType
    {

        /// <summary>
        /// Zero means no configuration type. The other numbers identify a configuration block and
        /// must keep their values.
        /// </summary>
        [Settings("None")]

        None = 0,

        /// <summary>
        /// Настройки каналов данных
        /// </summary>
        [Settings("Data channels")]
        DataChannels = 1,


        /// <summary>
        /// Параметры счётчика
        /// </summary>
        [Settings("Meter parameters")]
        MeterParams = 2,


        /// <summary>
        /// Часовой пояс
        /// </summary>
        [Settings("Time zone")]
        Timezone = 3,


        /// <summary>
        /// Сезонное время
        /// </summary>
        [Settings("Summer time")]
        SummerTime = 4,


        /// <summary>
        /// Расписание тарифов
        /// </summary>
        [Settings("Tariff schedule")]
        TariffSchedule = 5,


        /// <summary>
        /// Расписание передачи данных
        /// </summary>
        [Settings("Push data schedule")]
        PushSchedule = 6,


        /// <summary>
        /// Параметры архива
        /// </summary>
        [Settings("Archive parameters")]
        ArchiveParams = 7,


        /// <summary>
        /// Параметры мгновенных значений
        /// </summary>
        [Settings("Instant parameters")]
        InstantParams = 8,


        /// <summary>
        /// Параметры передачи событий
        /// </summary>
        [Settings("Events push parameters")]
        EventsParams = 9,


        /// <summary>
        /// Пароли
        /// </summary>
        [Settings("Passwords")]
        Passwords = 10,


        /// <summary>
        /// Строковый параметр
        /// </summary>
        [Settings("String parameter")]
        StringParam = 11,


        /// <summary>
        /// NTP параметры
        /// </summary>
        [Settings("NtpParams")]
        NtpParams = 12,


        /// <summary>
        /// Потребление в день
        /// </summary>
        [Settings("DayTraffic")]
        DayTraffic = 13,


        /// <summary>
        /// Серийной номер модуля связи
        /// </summary>

        [Settings("Communication module. Serial number")]
        CommunicateSerial = 14,

        /// <summary>
        /// Версия операционной системы модуля связи
        /// </summary>
        
        [Settings("Communication module. Operation system version")]
        CommunicateOsVersion = 15,

        /// <summary>
        /// Версия программы модуля связи
        /// </summary>
        
        [Settings("Communication module. Software version")]
        CommunicateSoftVersion = 16,

        /// <summary>
        /// Версия прошивки модуля связи
        /// </summary>
        
        [Settings("Communication module. Hardware version")]
        CommunicateHardVersion = 17,

        /// <summary>
        /// Настройки каналов данных
        /// </summary>
        [Settings("Data channels. Version 2")]
        DataChannels2 = 18,

        /// <summary>
        /// Каналы связи GSM
        /// </summary>
        [Settings("GSM channels")]
        GsmChannels = 19,

        /// <summary>
        /// Прямые каналы связи
        /// </summary>
        [Settings("Direct channels")]
        DirectChannels = 20

    }
}
