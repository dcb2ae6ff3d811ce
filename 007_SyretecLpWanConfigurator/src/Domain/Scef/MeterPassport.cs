/*
 * Wraps the protocol's meter passport with read timestamps and locates archives inside it. The
 * three Find methods each build a period and a value type and delegate to FindArchiveNumber, which
 * scans the passport's archive array in order.
 */
using System;
using System.Linq;
using Syretec.Mercury.LpWan.Protocol;
using VT = Syretec.Mercury.LpWan.Protocol.ValueType;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public class MeterPassport : MeterDataResult
    {
        public MeterPassport(DateTimeOffset dateRead, DateTime dateMeter, Mercury.LpWan.Protocol.MeterPassport value)
            : base(dateRead, dateMeter)
        {
            Value = value;
        }

        public Mercury.LpWan.Protocol.MeterPassport Value { get; private set; }

        public byte? FindMonthEnergyArchiveNumber()
        {
            return FindArchiveNumber(new Period
            {
                Type = PeriodType.Months,
                Value = 1
            },
            VT.EnergyActiveImport);
        }

        public byte? FindDayEnergyArchiveNumber()
        {
            return FindArchiveNumber(new Period
            {
                Type = PeriodType.Days,
                Value = 1
            },
            VT.EnergyActiveImport);
        }

        /// <summary>
        /// Looks for a 30-minute archive of period-average active import power.
        /// </summary>
        public byte? FindPowerProfileArchiveNumber()
        {
            return FindArchiveNumber(new Period
            {
                Type = PeriodType.Minutes,
                Value = 30
            },
            VT.PowerPeriodAverageActiveImport);
        }

        /// <summary>
        /// Returns the 1-based position of the first archive whose period type and value both match
        /// and whose value types include vtToFind, or null when none matches. For example, if the
        /// monthly active-import archive is the third entry (index 2), the result is 3.
        /// </summary>
        private byte? FindArchiveNumber(Period period, Mercury.LpWan.Protocol.ValueType vtToFind)
        {
            for (int archieveIndex = 0; archieveIndex < Value.Archives.Length; archieveIndex++)
            {
                var arch = Value.Archives[archieveIndex];
                if (arch.Period.Type == period.Type && arch.Period.Value == period.Value)
                {
                    if (arch.ValueTypes.Any(vt => vt == vtToFind))
                    {
                        return (byte)(archieveIndex + 1);
                    }
                }
            }

            return null;
        }
    }
}
