/*
 * Flattens a domain meter passport into a query result whose timestamps are Unix seconds.
 * FromPassport takes the read time, the meter time and the value's created date out of the
 * passport and converts each to seconds. It copies the parameter list and both versions into
 * ValueDto unchanged.
 */
using MeterPassport = Syretec.LpWan.Configurator.Domain.Scef.MeterPassport;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos
{
    public class MeterPassportDto
    {
        private MeterPassportDto() { }

        public MeterPassportDto(long readTimeUtc, long time, ValueDto value)
        {
            ReadTimeUtc = readTimeUtc;
            Time = time;
            Value = value;
        }

        public long ReadTimeUtc { get; }

        public long Time { get; }

        public ValueDto Value { get; }

        public static MeterPassportDto FromPassport(MeterPassport src)
        {
            // The read time goes through ToUnixTimeSeconds, while the meter time and created date
            // go through ToUnixTimeSecondsAsUnspecified. The two kinds of timestamp are converted
            // by different methods and should not be swapped.
            return new MeterPassportDto(
                src.DateRead.ToUnixTimeSeconds(),
                src.DateMeter.ToUnixTimeSecondsAsUnspecified(),
                new ValueDto(
                    src.Value.Params,
                    src.Value.MetrologyVersion,
                    src.Value.CommunicateVersion,
                    src.Value.CreatedDate.ToUnixTimeSecondsAsUnspecified()));
        }

        public class ValueDto
        {
            public ValueDto(PassportParam[] @params, Version metrologyVersion, Version communicateVersion, long createdDate)
            {
                Params = @params;
                MetrologyVersion = metrologyVersion;
                CommunicateVersion = communicateVersion;
                CreatedDate = createdDate;
            }

            /// <summary>
            /// Holds the same array the passport holds, so changes to its elements show through
            /// both.
            /// </summary>
            public PassportParam[] Params { get; }

            public Version MetrologyVersion { get; }

            public Version CommunicateVersion { get; }

            public long CreatedDate { get; }
        }
    }
}
