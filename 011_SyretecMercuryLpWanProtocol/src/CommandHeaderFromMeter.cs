using System;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Заголовок ответа
    /// </summary>
    public struct CommandHeaderFromMeter
    {
        /// <summary>
        /// Дата/время счётчика
        /// </summary>
        public DateTime DateTime;

        /// <summary>
        /// Команда
        /// </summary>
        public CommandFromMeter Command;

        /// <summary>
        /// Код ошибки
        /// </summary>
        public ErrorCode ErrorCode;
    }
}
