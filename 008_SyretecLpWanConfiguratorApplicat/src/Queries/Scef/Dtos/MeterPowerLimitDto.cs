/*
 * Records one power limit reading: read time, meter time, the limit value and its duration, each a
 * get-only property set once by the constructor.
 */
namespace Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos
{
    public class MeterPowerLimitDto
    {
        public MeterPowerLimitDto(long readTimeUtc, long time, ushort value, ushort duration)
        {
            ReadTimeUtc = readTimeUtc;
            Time = time;
            Value = value;
            Duration = duration;
        }

        public long ReadTimeUtc { get; }

        public long Time { get; }

        public ushort Value { get; }

        public ushort Duration { get; }
    }
}
