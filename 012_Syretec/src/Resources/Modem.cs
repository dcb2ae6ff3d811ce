namespace Resources
{
    /// <summary>The validation texts of the modem and client forms.</summary>
    internal static class Modem
    {
        /// <summary>
        /// Shown for a port outside 1 to 65535, the range of a nonzero TCP port number. A
        /// non-numeric entry has its own text below.
        /// </summary>
        public static string ValidationError_ModemPortAboveRange => "Порт должен быть в диапазоне от 1 до 65535";
        public static string ValidationError_NeedLocalPort => "Укажите локальный порт";
        public static string ValidationError_NeedModemAttempsBeforeDisable => "Укажите число попыток до отключения";
        public static string ValidationError_NeedModemDelayBetweenAttempts => "Укажите паузу между попытками";
        public static string ValidationError_NeedModemDelayBetweenPings => "Укажите паузу между пингами";
        public static string ValidationError_NeedModemDelayBetweenSms => "Укажите паузу между SMS";
        public static string ValidationError_NeedModemDeviceName => "Укажите COM-порт GSM-модема";
        public static string ValidationError_NeedModemName => "Укажите имя";
        public static string ValidationError_NeedModemPeriodicity => "Укажите периодичность проверки";
        public static string ValidationError_NeedSerialNumber => "Укажите серийный номер";
        public static string ValidationError_NotValidModemLocalPortValue => "Локальный порт должен быть числом";
    }

    /// <summary>The texts shared by all forms.</summary>
    internal static class Common
    {
        /// <summary>
        /// All texts are fixed Russian strings. No lookup by culture is done, so the forms show
        /// them whatever the UI language is.
        /// </summary>
        public static string ValidationGlobalError => "Ошибка проверки данных";
    }
}
