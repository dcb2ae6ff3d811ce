/*
 * Holds one journal read of meter events: the read and meter timestamps, the request parameters
 * behind it (a date range and a journal type), and the events found. Each event has a timestamp, a
 * journal type and an integer code. Every value is set once through a constructor and only read
 * afterwards.
 */
using System.Collections.Generic;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos
{
    public class MeterEventsDto
    {
        public MeterEventsDto(long readTimeUtc, long time, ParamsDto @params, IEnumerable<EventDto> value)
        {
            ReadTimeUtc = readTimeUtc;
            Time = time;
            Params = @params;
            Value = value;
        }

        public long ReadTimeUtc { get; private set; }

        public long Time { get; private set; }

        public ParamsDto Params { get; private set; }

        /// <summary>
        /// Keeps the sequence reference it was given, so a lazily evaluated query is enumerated
        /// again on each read.
        /// </summary>
        public IEnumerable<EventDto> Value { get; private set; }

        public class ParamsDto
        {
            public ParamsDto(int dateFrom, int dateTo, JournalType journalType)
            {
                DateFrom = dateFrom;
                DateTo = dateTo;
                JournalType = journalType;
            }

            public int DateFrom { get; private set; }

            public int DateTo { get; private set; }

            public JournalType JournalType { get; private set; }
        }

        public class EventDto
        {
            public EventDto(long t, JournalType jt, int ec)
            {
                T = t;
                Jt = jt;
                Ec = ec;
            }

            public long T { get; private set; }

            public JournalType Jt { get; private set; }

            public int Ec { get; private set; }
        }
    }
}
