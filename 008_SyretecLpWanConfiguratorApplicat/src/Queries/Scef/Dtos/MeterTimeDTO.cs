/*
 * Immutable result of a meter time read: the read interval, the time value read, and the last sync
 * time and type.
 */
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos
{
    public class MeterTimeDto
    {
        public MeterTimeDto(
            long readTimeStartUtc,
            long readTimeEndUtc,
            long value,
            long? lastSyncTimeUtc,
            TimeSyncType lastSyncType)
        {
            ReadTimeStartUtc = readTimeStartUtc;
            ReadTimeEndUtc = readTimeEndUtc;
            Value = value;
            LastSyncTimeUtc = lastSyncTimeUtc;
            LastSyncType = lastSyncType;
        }

        public long ReadTimeStartUtc { get; }

        public long ReadTimeEndUtc { get; }

        public long Value { get; }

        /// <summary>
        /// Nullable, so a read can report a sync type without a sync time; LastSyncType itself is
        /// never null.
        /// </summary>
        public long? LastSyncTimeUtc { get; }

        public TimeSyncType LastSyncType { get; }
    }
}
