/*
 * One archive value read from a meter, stamped through MeterDataResult with both a read time and
 * the meter's own time.
 */
using System;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public class MeterArchiveValue : MeterDataResult
    {
        public MeterArchiveValue(DateTimeOffset dateRead, DateTime dateMeter, ArchiveValue value)
            : base(dateRead, dateMeter)
        {
            Value = value;
        }

        public ArchiveValue Value { get; }
    }
}
