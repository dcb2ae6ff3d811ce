/*
 * Serializable form of one archive entry as FileRepository writes and reads it: when it was read,
 * the meter's own timestamp, and the protocol archive value, whose Time drives date-range
 * filtering.
 */
using Syretec.Mercury.LpWan.Protocol;
using System;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class MeterArchiveValueDto
    {
        public MeterArchiveValueDto()
        {
        }

        public MeterArchiveValueDto(DateTimeOffset dateRead, DateTime dateMeter, ArchiveValue value)
        {
            DateRead = dateRead;
            DateMeter = dateMeter;
            Value = value;
        }

        public DateTimeOffset DateRead { get; set; }
        public DateTime DateMeter { get; set; }
        public ArchiveValue Value { get; set; }
    }
}
