using System;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Параметры сессии
    /// </summary>
    [Flags]
    public enum PackageOptions
    {
        /// <summary>
        /// Отсутствует
        /// </summary>
        [Settings("None")]
        None = 0x0000,

        /// <summary>
        /// Первый пакет сессии
        /// </summary>
        [Settings("FirstPacket")]
        FirstPacket = 0x0001,

        /// <summary>
        /// Последний пакет сессии
        /// </summary>
        [Settings("LastPacket")]
        LastPacket = 0x0002,

        /// <summary>
        /// Адресован прибору учета
        /// </summary>
        [Settings("PacketToMeter")]
        PacketToMeter = 0x0004,

        /// <summary>
        /// Ответный пакет сессии
        /// </summary>
        [Settings("Response")]
        Response = 0x0008,

        /// <summary>
        /// Сжатый пакет
        /// </summary>
        [Settings("Compressed")]
        Compressed = 0x0010,

        /// <summary>
        /// Зашифрованный пакет
        /// </summary>
        [Settings("Encrypted")]
        Encrypted = 0x0020,

        /// <summary>
        /// Подтверждение
        /// </summary>
        [Settings("Acknowledgment")]
        Acknowledgment = 0x0040
    }
}
