/*
 * Serializable state section: protocol MeterStateParams with the meter's timestamp and two read
 * times. When loading, FileRepository passes them to the MeterState constructor in the order
 * DateRead, DateReadStart, DateMeter, Value.
 */
using Syretec.Mercury.LpWan.Protocol;
using System;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class MeterStateDto
    {
        public MeterStateDto()
        {
        }

        public MeterStateDto(DateTimeOffset dateRead, DateTimeOffset dateReadStart, DateTime dateMeter, MeterStateParams value)
        {
            DateRead = dateRead;
            Value = value;
            DateMeter = dateMeter;
            DateReadStart = dateReadStart;
        }

        public DateTimeOffset DateRead { get; set; }
        public DateTime DateMeter { get; set; }
        public MeterStateParams Value { get; set; }

        public DateTimeOffset DateReadStart { get; set; }

    }
}
