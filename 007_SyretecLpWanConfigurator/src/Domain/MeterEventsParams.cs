/*
 * Event settings for a meter: three nullable periods, each of which may be left unset, and
 * separate lists for regular and realtime events.
 */
using System.Collections.Generic;
using Inc = Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Domain
{
    public class MeterEventsParams
    {
        public Mercury.LpWan.Protocol.Period? PushPeriod { get; set; }
        public Mercury.LpWan.Protocol.Period? RealtimePeriod { get; set; }
        public Mercury.LpWan.Protocol.Period? PushRealtimePeriod { get; set; }
        public List<MeterEvent> Events { get; set; }
        public List<MeterEvent> RealtimeEvents { get; set; }
    }
}
