/*
 * A tariff schedule record: the tariff count, write time and an integer CRC of the schedule.
 */
using System;

namespace Syretec.LpWan.Configurator.Domain
{
    public class MeterTariffSchedule
    {
        public byte TariffCount { get; set; }
        public DateTime WriteTime { get; set; }
        public int ScheduleCrc { get; set; }
    }
}
