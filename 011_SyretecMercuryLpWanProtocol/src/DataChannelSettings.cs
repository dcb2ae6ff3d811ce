/*
 * Bit flags where Acknowledgment is bit 0 (value 1) and None, 0, means no bits are set.
 */
using System;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Настройки
    /// </summary>
    [Flags]
    public enum DataChannelSettings
    {
        [Settings("None")]
        None = 0,


        [Settings("Acknowledgment")]
        Acknowledgment = (1 << 0x00)
    }
}
