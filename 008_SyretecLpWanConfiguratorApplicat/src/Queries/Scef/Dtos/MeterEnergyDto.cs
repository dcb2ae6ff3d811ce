/*
 * Turns a meter's energy register readings, either instantaneous or archived, into a per-tariff
 * shape for query results. Each reading set is first keyed by value type, then each type's array
 * is split by position into a sum and tariff parts and regrouped so that each tariff slot carries
 * one value from each type. MeterEnergyDto wraps the resulting ValuesDataDto with its read time,
 * slice and spec time. Substruct subtracts two such sets slot by slot to give the difference
 * between two readings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.Mercury.LpWan.Protocol;
using ValueType = Syretec.Mercury.LpWan.Protocol.ValueType;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos
{
    public class MeterEnergyDto
    {
        public MeterEnergyDto(long? readTimeUtc, ValuesDto values)
        {
            ReadTimeUtc = readTimeUtc;
            Values = values;
        }

        /// <summary>
        /// Nullable, unlike the read times of the other meter DTOs here, so a result can exist
        /// without a known read time.
        /// </summary>
        public long? ReadTimeUtc { get; private set; }

        public ValuesDto Values { get; private set; }

        public class ValuesDto
        {
            public ValuesDto(long? time, MeterEnergySlices slice, ValuesDataDto data, long? specTime)
            {
                Time = time;
                Data = data;
                Slice = slice;
                SpecTime = specTime;
            }

            public long? Time { get; private set; }

            public MeterEnergySlices Slice { get; private set; }

            public ValuesDataDto Data { get; private set; }

            public long? SpecTime { get; private set; }
        }

        /// <summary>
        /// The properties have private setters, but the TariffValueDto objects inside them are
        /// mutable, so changing one changes it for every holder of that reference.
        /// </summary>
        public class ValuesDataDto
        {
            public ValuesDataDto(
                TariffValueDto t1,
                TariffValueDto t2,
                TariffValueDto t3,
                TariffValueDto t4,
                TariffValueDto sum,
                TariffValueDto loss)
            {
                T1 = t1;
                T2 = t2;
                T3 = t3;
                T4 = t4;
                Sum = sum;
                Loss = loss;
            }

            public TariffValueDto T1 { get; private set; }
            public TariffValueDto T2 { get; private set; }
            public TariffValueDto T3 { get; private set; }
            public TariffValueDto T4 { get; private set; }
            public TariffValueDto Sum { get; private set; }
            public TariffValueDto Loss { get; private set; }

            /// <summary>
            /// Returns a new set in which each field of each slot is this value minus the matching
            /// value of v, for example T1.Ap 120.5 minus 100.0 gives 20.5; neither operand is
            /// changed. All six slots of both sets are dereferenced, so none may be null.
            /// </summary>
            public ValuesDataDto Substruct(ValuesDataDto v)
            {
                TariffValueDto SustructTariff(TariffValueDto v1, TariffValueDto v2)
                {
                    return new TariffValueDto(
                       SubstructIfNotNull(v1.Ap, v2.Ap),
                       SubstructIfNotNull(v1.Am, v2.Am),
                       SubstructIfNotNull(v1.Rp, v2.Rp),
                       SubstructIfNotNull(v1.Rm, v2.Rm),
                       SubstructIfNotNull(v1.Ap1, v2.Ap1),
                       SubstructIfNotNull(v1.Ap2, v2.Ap2),
                       SubstructIfNotNull(v1.Ap3, v2.Ap3));
                }

                // A field missing on either side gives null rather than treating the gap as zero,
                // so 120 minus null is null, not 120.
                decimal? SubstructIfNotNull(decimal? d1, decimal? d2)
                {
                    var va = d1;
                    var vb = d2;
                    return va != null && vb != null ? va - vb : null;
                }

                return new ValuesDataDto(
                    SustructTariff(T1, v.T1),
                    SustructTariff(T2, v.T2),
                    SustructTariff(T3, v.T3),
                    SustructTariff(T4, v.T4),
                    SustructTariff(Sum, v.Sum),
                    SustructTariff(Loss, v.Loss));
            }

            /// <summary>
            /// ToDictionary throws ArgumentException if two values share a ValueType, so each type
            /// may appear at most once in the input.
            /// </summary>
            public static ValuesDataDto FromInstantValues(IEnumerable<InstantaneousValue> values)
            {
                return FromDictByValueType(
                   values.ToDictionary(v => v.ValueType, v => v.Values));
            }

            /// <summary>
            /// The same one-entry-per-type rule applies, so archive rows for several times cannot
            /// be passed in one call.
            /// </summary>
            public static ValuesDataDto FromArchiveValues(IEnumerable<MeterArchiveValue> values)
            {
                return FromDictByValueType(
                   values.ToDictionary(v => v.Value.ValueType, v => v.Value.Values));
            }

            /// <summary>
            /// Reads seven value types and transposes them. The n-th element of each type goes into
            /// the n-th slot's TariffValueDto, in the order ap, am, rp, rm, then the L1, L2 and L3
            /// import values, held here as sum, loss and diff. A type absent from the dictionary
            /// leaves its field null in every slot.
            /// </summary>
            private static ValuesDataDto FromDictByValueType(
               Dictionary<ValueType, double[]> valueTypes2Values)
            {
                var ap = AsDoubles(valueTypes2Values, ValueType.EnergyActiveImport);
                var am = AsDoubles(valueTypes2Values, ValueType.EnergyActiveExport);
                var rp = AsDoubles(valueTypes2Values, ValueType.EnergyReactiveImport);
                var rm = AsDoubles(valueTypes2Values, ValueType.EnergyReactiveExport);
                var sum = AsDoubles(valueTypes2Values, ValueType.EnergyActiveImportL1);
                var loss = AsDoubles(valueTypes2Values, ValueType.EnergyActiveImportL2);
                var diff = AsDoubles(valueTypes2Values, ValueType.EnergyActiveImportL3);

                return new ValuesDataDto(
                    new TariffValueDto(ap.t1, am.t1, rp.t1, rm.t1, sum.t1, loss.t1, diff.t1),
                    new TariffValueDto(ap.t2, am.t2, rp.t2, rm.t2, sum.t2, loss.t2, diff.t2),
                    new TariffValueDto(ap.t3, am.t3, rp.t3, rm.t3, sum.t3, loss.t3, diff.t3),
                    new TariffValueDto(ap.t4, am.t4, rp.t4, rm.t4, sum.t4, loss.t4, diff.t4),
                    new TariffValueDto(ap.sum, am.sum, rp.sum, rm.sum, sum.sum, loss.sum, diff.sum),
                    new TariffValueDto(ap.loss, am.loss, rp.loss, rm.loss, sum.loss, loss.loss, diff.loss)
                );
            }

            /// <summary>
            /// Splits one type's array by position: index 0 is the sum, indexes 1 to 4 are tariffs
            /// 1 to 4, and anything after index 4 is ignored. For example, [100, 40, 30, 20, 10]
            /// gives sum 100, t1 40, t2 30, t3 20 and t4 10, while [100, 40] gives sum 100, t1 40
            /// and null for t2 to t4.
            /// </summary>
            private static (decimal? sum, decimal? t1, decimal? t2, decimal? t3, decimal? t4, decimal? loss)
                AsDoubles(Dictionary<ValueType, double[]> valueTypes2Values, ValueType vt)
            {
                // Every field starts null, so a missing type or a short array leaves the untouched
                // positions null rather than zero.
                var ret = (sum: (decimal?)null, t1: (decimal?)null, t2: (decimal?)null, t3: (decimal?)null, t4: (decimal?)null, loss: (decimal?)null);

                if (valueTypes2Values.TryGetValue(vt, out var values))
                {
                    if (values.Length > 0)
                    {
                        var val = values[0];
                        // Convert.ToDecimal throws OverflowException for NaN, infinity or a
                        // magnitude beyond decimal's range, so one such reading fails the whole
                        // conversion.
                        ret.sum = Convert.ToDecimal(val);

                        if (values.Length > 1)
                        {
                            val = values[1];
                            ret.t1 = Convert.ToDecimal(val);

                            if (values.Length > 2)
                            {
                                val = values[2];
                                ret.t2 = Convert.ToDecimal(val);

                                if (values.Length > 3)
                                {
                                    val = values[3];
                                    ret.t3 = Convert.ToDecimal(val);

                                    if (values.Length > 4)
                                    {
                                        val = values[4];
                                        ret.t4 = Convert.ToDecimal(val);
                                    }
                                }
                            }
                        }
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Seven nullable decimals for one tariff slot. Unlike the other DTOs in this file, its
        /// setters are public, so fields can be edited after construction.
        /// </summary>
        public class TariffValueDto
        {
            public TariffValueDto(decimal? ap, decimal? am, decimal? rp, decimal? rm, decimal? ap1, decimal? ap2, decimal? ap3)
            {
                Ap = ap;
                Am = am;
                Rp = rp;
                Rm = rm;
                Ap1 = ap1;
                Ap2 = ap2;
                Ap3 = ap3;
            }

            public decimal? Ap { get; set; }
            public decimal? Am { get; set; }
            public decimal? Rp { get; set; }
            public decimal? Rm { get; set; }
            public decimal? Ap1 { get; set; }
            public decimal? Ap2 { get; set; }
            public decimal? Ap3 { get; set; }
        }
    }
}
