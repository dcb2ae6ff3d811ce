/*
 * Base for timestamped meter readings; it keeps DateRead as a DateTimeOffset and DateMeter as a
 * plain DateTime, both fixed at construction.
 */
using System;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public abstract class MeterDataResult
    {
        public MeterDataResult(
            DateTimeOffset dateRead, 
            DateTime dateMeter)
        {
            DateRead = dateRead;
            DateMeter = dateMeter;
        }

        public DateTimeOffset DateRead { get; }
        public DateTime DateMeter { get; }
    }
}
