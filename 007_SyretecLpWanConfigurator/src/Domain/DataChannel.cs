/*
 * Describes one data channel: address and port, the meter-state period, and acknowledgement
 * settings made of an enable flag and a byte timeout and retry count.
 */
namespace Syretec.LpWan.Configurator.Domain
{
    public class DataChannel
    {
        public string Address { get; set; }
        public ushort Port { get; set; }
        public Mercury.LpWan.Protocol.Period MeterStatePeriod { get; set; }

        public bool UseAck { get; set; }
        public byte AckTimeout { get; set; }
        public byte AckTryCount { get; set; }
    }
}
