/*
 * Serializable energy section of a meter: the read time, the meter's own time, and the values as
 * protocol InstantaneousValue items, the same element type the instants section uses.
 */
using Syretec.Mercury.LpWan.Protocol;
using System;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class MeterEnergyDto
    {
        public MeterEnergyDto()
        {
        }

        public MeterEnergyDto(DateTimeOffset dateRead, DateTime dateMeter, InstantaneousValue[] values)
        {
            DateRead = dateRead;
            Values = values;
            DateMeter = dateMeter;
        }

        public DateTimeOffset DateRead { get; set; }
        public DateTime DateMeter { get; set; }
        public InstantaneousValue[] Values { get; set; }
    }
}
