/*
 * Converts a meter's instantaneous readings into one flat record of per-phase and total electrical
 * quantities. FromInstantValues keys the readings by value type. It copies voltages, currents,
 * frequency, angles and power factors straight across through AsDouble, and builds each active,
 * reactive and apparent power figure through Power, which nets an import reading against an export
 * reading. Any quantity whose type is missing comes out null. MeterInstantValuesDto and ValuesDto
 * only add the read time and meter time around that record.
 */
using System.Collections.Generic;
using System.Linq;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos
{
    public class MeterInstantValuesDto
    {
        public MeterInstantValuesDto(long readTimeUtc, ValuesDto values)
        {
            ReadTimeUtc = readTimeUtc;
            Values = values;
        }
       
        public long ReadTimeUtc { get; private set; }

        public ValuesDto Values { get; private set; }

        public class ValuesDto
        {
            public ValuesDto(long time, ValuesDataDto data)
            {
                Time = time;
                Data = data;
            }

            public long Time { get; private set; }

            public ValuesDataDto Data { get; private set; }
        }

        /// <summary>
        /// Twenty-five nullable quantities, filled once by the constructor. Parameter order is the
        /// only link between each argument and its property, so FromInstantValues must pass them in
        /// exactly this order.
        /// </summary>
        public class ValuesDataDto
        {
            public ValuesDataDto(
               decimal? u1,
               decimal? u2,
               decimal? u3,
               decimal? i1,
               decimal? i2,
               decimal? i3,
               decimal? f,
               decimal? l1L2,
               decimal? l1L3,
               decimal? l2L3,
               decimal? cosPhi1,
               decimal? cosPhi2,
               decimal? cosPhi3,
               decimal? p1,
               decimal? p2,
               decimal? p3,
               decimal? p,
               decimal? q1,
               decimal? q2,
               decimal? q3,
               decimal? q,
               decimal? s1,
               decimal? s2,
               decimal? s3,
               decimal? s)
            {
                U1 = u1;
                U2 = u2;
                U3 = u3;
                I1 = i1;
                I2 = i2;
                I3 = i3;
                F = f;
                L1L2 = l1L2;
                L1L3 = l1L3;
                L2L3 = l2L3;
                CosPhi1 = cosPhi1;
                CosPhi2 = cosPhi2;
                CosPhi3 = cosPhi3;
                P1 = p1;
                P2 = p2;
                P3 = p3;
                P = p;
                Q1 = q1;
                Q2 = q2;
                Q3 = q3;
                Q = q;
                S1 = s1;
                S2 = s2;
                S3 = s3;
                S = s;
            }

            public decimal? U1 { get; private set; }

            public decimal? U2 { get; private set; }

            public decimal? U3 { get; private set; }

            public decimal? I1 { get; private set; }

            public decimal? I2 { get; private set; }

            public decimal? I3 { get; private set; }

            public decimal? F { get; private set; }

            public decimal? L1L2 { get; private set; }

            public decimal? L1L3 { get; private set; }

            public decimal? L2L3 { get; private set; }

            public decimal? CosPhi1 { get; private set; }

            public decimal? CosPhi2 { get; private set; }

            public decimal? CosPhi3 { get; private set; }

            public decimal? P1 { get; private set; }

            public decimal? P2 { get; private set; }

            public decimal? P3 { get; private set; }

            public decimal? P { get; private set; }

            public decimal? Q1 { get; private set; }

            public decimal? Q2 { get; private set; }

            public decimal? Q3 { get; private set; }

            public decimal? Q { get; private set; }

            public decimal? S1 { get; private set; }

            public decimal? S2 { get; private set; }

            public decimal? S3 { get; private set; }

            public decimal? S { get; private set; }

            /// <summary>
            /// ToDictionary throws ArgumentException when two readings share a ValueType, so the
            /// input must hold at most one reading per type.
            /// </summary>
            public static ValuesDataDto FromInstantValues(IEnumerable<InstantaneousValue> values)
            {
                var vt = values.ToDictionary(v => v.ValueType, v => v.Values);

                // Power factor types are stored under the CosPhi names, and the three angle types
                // go to L1L2, L1L3 and L2L3.
                return new ValuesDataDto(
                    //voltage A, B, C
                    AsDouble(vt, ValueType.VoltageL1),
                    AsDouble(vt, ValueType.VoltageL2),
                    AsDouble(vt, ValueType.VoltageL3),
                    //current A, B, C
                    AsDouble(vt, ValueType.CurrentL1),
                    AsDouble(vt, ValueType.CurrentL2),
                    AsDouble(vt, ValueType.CurrentL3),
                    //frequency
                    AsDouble(vt, ValueType.Frequency),
                    //un-Squared angles
                    AsDouble(vt, ValueType.AngleVoltageL1VoltageL2),
                    AsDouble(vt, ValueType.AngleVoltageL1VoltageL3),
                    AsDouble(vt, ValueType.AngleVoltageL2VoltageL3),
                    //cos(phi) A, B, C
                    AsDouble(vt, ValueType.PowerFactorL1),
                    AsDouble(vt, ValueType.PowerFactorL2),
                    AsDouble(vt, ValueType.PowerFactorL3),
                    //active power A, B, C, total
                    Power(vt, ValueType.PowerActiveImportL1, ValueType.PowerActiveExportL1),
                    Power(vt, ValueType.PowerActiveImportL2, ValueType.PowerActiveExportL2),
                    Power(vt, ValueType.PowerActiveImportL3, ValueType.PowerActiveExportL3),
                    Power(vt, ValueType.PowerActiveImport, ValueType.PowerActiveExport),
                    //reactive power A, B, C, total
                    Power(vt, ValueType.PowerReactiveImportL1, ValueType.PowerReactiveExportL1),
                    Power(vt, ValueType.PowerReactiveImportL2, ValueType.PowerReactiveExportL2),
                    Power(vt, ValueType.PowerReactiveImportL3, ValueType.PowerReactiveExportL3),
                    Power(vt, ValueType.PowerReactiveImport, ValueType.PowerReactiveExport),
                    //full power A, B, C, total
                    Power(vt, ValueType.PowerApparentImportL1, ValueType.PowerApparentExportL1),
                    Power(vt, ValueType.PowerApparentImportL2, ValueType.PowerApparentExportL2),
                    Power(vt, ValueType.PowerApparentImportL3, ValueType.PowerApparentExportL3),
                    Power(vt, ValueType.PowerApparentImport, ValueType.PowerApparentExport)
                    );
            }

            /// <summary>
            /// Takes only the first element of the type's array and ignores the rest. An entry with
            /// an empty array throws IndexOutOfRangeException, and the explicit double-to-decimal
            /// cast throws OverflowException for NaN, infinity or values outside decimal's range.
            /// </summary>
            private static decimal? AsDouble(Dictionary<ValueType, double[]> valueTypes2Values, ValueType vt)
            {
                if (valueTypes2Values.TryGetValue(vt, out var v))
                {
                    return (decimal)v[0];
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Both directions are looked up independently, so either may be missing; the combining
            /// rule lives in AggregatePower.
            /// </summary>
            private static decimal? Power(Dictionary<ValueType, double[]> valueTypes2Values, ValueType vtImport, ValueType vtExport)
            {
                var import = AsDouble(valueTypes2Values, vtImport);
                var export = AsDouble(valueTypes2Values, vtExport);
                return AggregatePower(import, export);
            }

            /// <summary>
            /// Returns null only when both sides are missing; otherwise a missing side counts as
            /// zero. For example, import 5 and export 2 give 3, import 5 with no export gives 5,
            /// and no import with export 2 gives -2, so export-only power comes out negative.
            /// </summary>
            private static decimal? AggregatePower(decimal? import, decimal? export)
            {
                // The coalesce only tests whether at least one side has a value; its result is not
                // used in the arithmetic.
                var import_null_export = import ?? export;
                return import_null_export == null ? (decimal?)null : (import.GetValueOrDefault() - export.GetValueOrDefault());
            }
        }
    }
}
