/*
 * A load state reading: a single boolean value stamped with read and meter times.
 */
using System;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public class MeterLoadState : MeterDataResult
    {
        public MeterLoadState(DateTimeOffset dateRead, DateTime dateMeter, bool value)
            : base(dateRead, dateMeter)
        {
            Value = value;
        }

        public bool Value { get; }
    }
}
