/*
 * An energy reading: an array of instantaneous values, stored as passed without checks, plus the
 * two timestamps from MeterDataResult.
 */
using System;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public class MeterEnergy : MeterDataResult
    {
        public MeterEnergy(DateTimeOffset dateRead, DateTime dateMeter, InstantaneousValue[] values)
            :base(dateRead, dateMeter)
        {
            Values = values;
        }

        public InstantaneousValue[] Values { get; private set; }
    }
}
