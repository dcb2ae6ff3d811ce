/*
 * Holds device-wide settings: a signed timezone value and an unsigned daily traffic ceiling.
 */
namespace Syretec.LpWan.Configurator.Domain
{
    public class CommonParams
    {
        public short Timezone { get; set; }

        public uint MaxDayTraffic { get; set; }
    }
}
