/*
 * Serializable tariff schedule section: a protocol ScheduleParams of byte with the read time and
 * the meter timestamp. FileRepository fills it from the domain property TariffSchdule.
 */
using Syretec.Mercury.LpWan.Protocol;
using System;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class MeterTariffScheduleDto
    {
        public MeterTariffScheduleDto()
        {
        }

        public MeterTariffScheduleDto(DateTimeOffset dateRead, DateTime dateMeter, ScheduleParams<byte> value)
        {
            DateRead = dateRead;
            Value = value;
            DateMeter = dateMeter;
        }

        public DateTimeOffset DateRead { get; set; }
        public DateTime DateMeter { get; set; }
        public ScheduleParams<byte> Value { get; set; }
    }
}
