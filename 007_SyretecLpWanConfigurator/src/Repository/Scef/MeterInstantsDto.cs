/*
 * Serializable instantaneous readings of a meter, shaped like the energy section: when they were
 * read, the meter clock time, and the array of protocol values.
 */
using Syretec.Mercury.LpWan.Protocol;
using System;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class MeterInstantsDto
    {
        public MeterInstantsDto()
        {
        }

        public MeterInstantsDto(DateTimeOffset dateRead, DateTime dateMeter, InstantaneousValue[] values)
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
