using System;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    /// <summary>
    /// A power limit and its duration read from a meter, kept with both timestamps.
    /// </summary>
    public class MeterPowerLimit : MeterDataResult
    {
        public MeterPowerLimit(DateTimeOffset dateRead, DateTime dateMeter, ushort value, ushort duration)
            : base(dateRead, dateMeter)
        {
            Value = value;
            Duration = duration;
        }

        public ushort Value { get; }
        public ushort Duration { get; }
    }
}
