/*
 * Records one load state reading: when it was read, the meter's own time and a boolean state, all
 * fixed at construction through get-only properties.
 */
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos
{
    public class MeterLoadStateDto
    {
        public MeterLoadStateDto(long readTimeUtc, long time, bool value)
        {
            ReadTimeUtc = readTimeUtc;
            Time = time;
            Value = value;
        }

        public long ReadTimeUtc { get; }

        public long Time { get; }

        public bool Value { get; }
    }
}
