/*
 * An instantaneous reading: an array of values, stored as passed without checks, plus the two
 * timestamps from MeterDataResult.
 */
using System;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public class MeterInstants : MeterDataResult
    {
        public MeterInstants(DateTimeOffset dateRead, DateTime dateMeter, InstantaneousValue[] values)
            : base(dateRead, dateMeter)
        {
            Values = values;
        }

        public InstantaneousValue[] Values { get; private set; }
    }
}
