/*
 * Instantaneous-value settings for a meter: a push period and a HashSet of value types, so a value
 * type added twice is stored only once.
 */
using System;
using System.Collections.Generic;
using VT = Syretec.Mercury.LpWan.Protocol.ValueType;

namespace Syretec.LpWan.Configurator.Domain
{
    public class MeterInstantParams
    {
        public Mercury.LpWan.Protocol.Period PushPeriod { get; set; }

        public HashSet<Mercury.LpWan.Protocol.ValueType> Values { get; set; }
    }
}
