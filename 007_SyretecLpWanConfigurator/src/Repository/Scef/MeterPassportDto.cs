/*
 * Serializable passport section: the protocol MeterPassport value with the time it was read and
 * the meter's own timestamp. FileRepository stores null when the section is absent.
 */
using Syretec.Mercury.LpWan.Protocol;
using System;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class MeterPassportDto
    {
        public MeterPassportDto()
        {
        }

        public MeterPassportDto(DateTimeOffset dateRead, DateTime dateMeter, MeterPassport value)
        {
            DateRead = dateRead;
            Value = value;
            DateMeter = dateMeter;
        }

        public DateTimeOffset DateRead { get; set; }
        public DateTime DateMeter { get; set; }
        public MeterPassport Value { get; set; }

    }
}
