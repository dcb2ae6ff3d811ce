using System;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    /// <summary>
    /// A tariff schedule read from a meter, with its read and meter times.
    /// </summary>
    public class MeterTariffSchedule : MeterDataResult
    {
        public MeterTariffSchedule(DateTimeOffset dateRead, DateTime dateMeter, ScheduleParams<byte> value)
            : base(dateRead, dateMeter)
        {
            Value = value;
        }

        public ScheduleParams<byte> Value { get; }
    }
}
