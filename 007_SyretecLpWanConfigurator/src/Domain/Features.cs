/*
 * Capability flags and limits of a device: which channel kinds it supports, how many main and
 * reserve data channels and SIMs it has, whether data channels carry an IP address and support
 * acknowledgements, the meter count limit, and the available meter ports.
 */
namespace Syretec.LpWan.Configurator.Domain
{
    public class Features
    {
        /// <summary>
        /// Leaves the counts at zero, MeterPorts null and the support flags false, while
        /// DataChannelsHasIp and DataChannelsSupportsAck keep their initializer value of true.
        /// </summary>
        public Features()
        {

        }

        /// <summary>
        /// Overwrites every property, including the two that otherwise default to true.
        /// </summary>
        public Features(
            bool supportsGsm,
            bool supportsNidd,
            bool supportsDirectChannels,
            byte mainDataChannelsMaxCount,
            byte reserveDataChannelsMaxCount,
            byte simCount,
            bool dataChannelsHasIp,
            bool dataChannelsSupportsAck,
            byte maxMetersCount,
            MeterPorts[] meterPorts)
        {
            SupportsGsm = supportsGsm;
            SupportsNidd = supportsNidd;
            SupportsDirectChannels = supportsDirectChannels;
            MainDataChannelsMaxCount = mainDataChannelsMaxCount;
            ReserveDataChannelsMaxCount = reserveDataChannelsMaxCount;
            SimCount = simCount;
            DataChannelsHasIp = dataChannelsHasIp;
            DataChannelsSupportsAck = dataChannelsSupportsAck;
            MaxMetersCount = maxMetersCount;
            MeterPorts = meterPorts;
        }

        public bool SupportsGsm { get; set; }
        public bool SupportsNidd { get; set; }

        public bool SupportsDirectChannels { get; set; }

        public byte MainDataChannelsMaxCount { get; set; }

        public byte ReserveDataChannelsMaxCount { get; set; }

        public byte SimCount { get; set; }

        public bool DataChannelsHasIp { get; set; } = true;

        public bool DataChannelsSupportsAck { get; set; } = true;

        public byte MaxMetersCount { get; set; }

        public MeterPorts[] MeterPorts { get; set; }
    }
}
