/*
 * One direct channel's settings: a byte ChannelNumber, an address, a TCP port, a serial port
 * number, and connect and idle timeouts held as ushorts.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Прямой канал связи
    /// </summary>
    public struct DirectChannel
    {
        public byte ChannelNumber;

        public string Address;

        public ushort TcpPort;

        public ushort ConnectTimeout;

        public ushort IdleTimeout;

        public byte SerialPortNumber;
    }
}
