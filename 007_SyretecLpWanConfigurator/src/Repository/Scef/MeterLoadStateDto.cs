/*
 * Serializable load state of a meter: a single boolean value with the time it was read and the
 * meter's own timestamp.
 */
using System;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class MeterLoadStateDto
    {
        public MeterLoadStateDto()
        {
        }

        public MeterLoadStateDto(DateTimeOffset dateRead, DateTime dateMeter, bool value)
        {
            DateRead = dateRead;
            Value = value;
            DateMeter = dateMeter;
        }

        public DateTimeOffset DateRead { get; set; }
        public DateTime DateMeter { get; set; }
        public bool Value { get; set; }
    }
}
