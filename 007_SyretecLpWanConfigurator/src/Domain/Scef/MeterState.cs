using System;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public class MeterState : MeterDataResult
    {
        /// <summary>
        /// Besides the end of reading (DateRead) it keeps DateReadStart, when reading began.
        /// </summary>
        public MeterState(DateTimeOffset dateRead, DateTimeOffset dateReadStart, DateTime dateMeter, MeterStateParams value)
            : base(dateRead, dateMeter)
        {
            DateReadStart = dateReadStart;
            Value = value;
        }

        public DateTimeOffset DateReadStart { get; }
        public MeterStateParams Value { get; }
    }
}
