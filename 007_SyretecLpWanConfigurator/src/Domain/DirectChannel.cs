/*
 * One direct channel: channel number, remote address and TCP port, connect and idle timeouts, and
 * a serial port number.
 */
namespace Syretec.LpWan.Configurator.Domain
{
    public class DirectChannel
    {
        public byte ChannelNumber { get; set; }
        public string Address { get; set; }
        public ushort TcpPort { get; set; }
        public ushort ConnectTimeout { get; set; }
        public ushort IdleTimeout { get; set; }
        public byte SerialPortNumber { get; set; }
    }
}
