/*
 * Builds a power profile result from archive rows by grouping them on their meter timestamp. Each
 * group becomes one ProfileDto of three averaged power values (active import, reactive import and
 * reactive export), each with its quality flag. A timestamp is kept only if all three are present.
 * The private constructor means instances come only from FromPowerProfileArchive, which also
 * attaches the request's date range unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos
{
    public class MeterPowerProfileDto
    {
        private MeterPowerProfileDto(IEnumerable<ProfileDto> values, ParamsDto @params)
        {
            Values = values;
            Params = @params;
        }

        public IEnumerable<ProfileDto> Values { get; private set; }

        public ParamsDto Params { get; private set; }


        public static MeterPowerProfileDto FromPowerProfileArchive(IEnumerable<MeterArchiveValue> src, ParamsDto @params)
        {
            var list = new List<ProfileDto>();

            // GroupBy keeps groups in the order their first row appears in src, so the output
            // follows input order rather than being sorted by time.
            foreach (var g in src.GroupBy(v => v.Value.Time))
            {
                // Keyed by value type within one timestamp; two rows of the same type at the same
                // time make ToDictionary throw ArgumentException.
                var v_g = g.ToDictionary(tg => tg.Value.ValueType);
                ValueDto epai = null;
                ValueDto epri = null;
                ValueDto epre = null;

                if (v_g.TryGetValue(ValueType.PowerPeriodAverageActiveImport, out var epai1))
                {
                    // Only the first element of the row's array is used, so each matched row needs
                    // a non-empty array.
                    epai = new ValueDto(epai1.Value.Values[0], epai1.Value.Quality);
                }
                if (v_g.TryGetValue(ValueType.PowerPeriodAverageReactiveImport, out var epri1))
                {
                    epri = new ValueDto(epri1.Value.Values[0], epri1.Value.Quality);
                }
                if (v_g.TryGetValue(ValueType.PowerPeriodAverageReactiveExport, out var epre1))
                {
                    epre = new ValueDto(epre1.Value.Values[0], epre1.Value.Quality);
                }

                // Incomplete timestamps are dropped without notice; for example, a time with
                // active and reactive import but no reactive export yields no profile entry.
                if (epai != null && epri != null && epre != null)
                {
                    // T and Tr both come from the group's first row, so DateRead on the other rows
                    // is ignored.
                    var gv = g.FirstOrDefault();
                    list.Add(new ProfileDto(gv.Value.Time.ToUnixTimeSecondsAsUnspecified(), gv.DateRead.ToUnixTimeSeconds(), epai, epri, epre));
                }
            }

            return new MeterPowerProfileDto(list, @params);
        }

        public class ParamsDto
        {
            public ParamsDto(int dateFrom, int dateTo)
            {
                DateFrom = dateFrom;
                DateTo = dateTo;
            }

            public int DateFrom { get; private set; }

            public int DateTo { get; private set; }
        }

        public class ProfileDto
        {
            public ProfileDto(long t, long tr, ValueDto epai, ValueDto epri, ValueDto epre)
            {
                T = t;
                Tr = tr;
                Epai = epai;
                Epri = epri;
                Epre = epre;
            }

            public long T { get; private set; }

            public long Tr { get; private set; }

            public ValueDto Epai { get; private set; }

            public ValueDto Epri { get; private set; }

            public ValueDto Epre { get; private set; }
        }

        public class ValueDto
        {
            public ValueDto(double v, ValueQuality q)
            {
                V = v;
                Q = q;
            }

            public double V { get; private set; }
            public ValueQuality Q { get; private set; }
        }
    }
}
