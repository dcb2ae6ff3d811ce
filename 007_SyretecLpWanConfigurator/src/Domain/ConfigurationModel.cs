/*
 * Groups the configurable sections of a device into one object: common settings, a list of
 * per-meter parameters, device info, GSM, data and direct channels, and feature flags.
 */
using System.Collections.Generic;

namespace Syretec.LpWan.Configurator.Domain
{
    public class ConfigurationModel
    {
        public CommonParams CommonParams { get; set; }

        public List<MeterParams> MetersParams { get; set; }

        public DeviceInfo DeviceInfo { get; set; }

        public GsmChannels GsmChannels { get; set; }

        public DataChannels DataChannels { get; set; }

        public List<DirectChannel> DirectChannels { get; set; }

        public Features Features { get; set; }
    }
}
