/*
 * Serializable power limit section: a value and a duration, both ushort and so each in the range 0
 * to 65535, with the read time and the meter's timestamp. FileRepository copies both numbers
 * unchanged.
 */
using System;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class MeterPowerLimitDto
    {
        public MeterPowerLimitDto()
        {
        }

        public MeterPowerLimitDto(DateTimeOffset dateRead, DateTime dateMeter, ushort value, ushort duration)
        {
            DateRead = dateRead;
            Value = value;
            DateMeter = dateMeter;
            Duration = duration;
        }

        public DateTimeOffset DateRead { get; set; }
        public DateTime DateMeter { get; set; }
        public ushort Value { get; set; }
        public ushort Duration { get; set; }
    }
}
