/*
 * A push schedule record: when it was written and an integer CRC of the schedule.
 */
using System;

namespace Syretec.LpWan.Configurator.Domain
{
    public class MeterPushSchedule
    {
        public DateTime WriteTime { get; set; }
        public int ScheduleCrc { get; set; }
    }
}
