/*
 * Archive settings for a meter; only the push period is kept here.
 */
using System;
using VT = Syretec.Mercury.LpWan.Protocol.ValueType;

namespace Syretec.LpWan.Configurator.Domain
{
    public class MeterArchiveParams
    {
        public Mercury.LpWan.Protocol.Period PushPeriod { get; set; }
    }
}
