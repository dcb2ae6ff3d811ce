/*
 * Represents a date interval that includes both ends. The constructor rejects from later than to,
 * and equal ends give a range containing a single instant. default(DateRange) bypasses the
 * constructor, so both ends are DateTime.MinValue.
 */
using System;

namespace Syretec.LpWan.Configurator.ValueObjects
{
    public struct DateRange
    {
        public DateRange(DateTime from, DateTime to)
        {
            if (from > to) throw new ArgumentOutOfRangeException(nameof(to), "Has to be greater or equal from");

            From = from;
            To = to;
        }

        public DateTime From { get; }
        public DateTime To { get; }

        public bool ContainsDate(DateTime date)
        {
            // Both bounds count as inside, so ContainsDate returns true for a date equal to From
            // or to To.
            return From <= date && date <= To;
        }
    }
}
