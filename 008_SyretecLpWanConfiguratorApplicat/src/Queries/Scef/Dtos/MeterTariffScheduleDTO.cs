/*
 * Carries a meter tariff schedule read, as immutable data for query results.
 * MeterTariffScheduleDto pairs a read time and a time value with a ValueDto. ValueDto maps a
 * domain MeterTariffSchedule into season, week, day and special-day entries, each copying plain
 * byte fields.
 */
using System.Collections.Generic;
using System.Linq;
using Syretec.LpWan.Configurator.Domain.Scef;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos
{
    public class MeterTariffScheduleDto
    {
        public MeterTariffScheduleDto(
            long readTimeUtc,
            long time,
            ValueDto value)
        {
            ReadTimeUtc = readTimeUtc;
            Time = time;
            Value = value;
        }

        public long ReadTimeUtc { get; }

        public long Time { get; }

        /// <summary>
        /// The setter is private and is assigned only in the constructor, so the value is fixed
        /// after construction.
        /// </summary>
        public ValueDto Value { get; private set; }

        #region Subtypes

        public class ValueDto
        {
            public ValueDto(
                IEnumerable<SeasonDto> seasons,
                IEnumerable<WeekDto> weeks,
                IEnumerable<DayDto> days,
                IEnumerable<SpecialDayDto> specialDays)
            {
                Seasons = seasons;
                Weeks = weeks;
                Days = days;
                SpecialDays = specialDays;
            }

            public IEnumerable<SeasonDto> Seasons { get; }

            public IEnumerable<WeekDto> Weeks { get; }

            public IEnumerable<DayDto> Days { get; }

            public IEnumerable<SpecialDayDto> SpecialDays { get; }

            /// <summary>
            /// The four Select calls are lazy. Entries are built each time a collection is
            /// enumerated, and reflect the source collections as they are at that time, not when
            /// the DTO was made. Src.Value and each source collection are read at once, so a null
            /// src.Value throws immediately, here.
            /// </summary>
            public static ValueDto FromMeterTariffSchedule(MeterTariffSchedule src)
                => new ValueDto(
                    src.Value.Seasons.Select(s => new SeasonDto(s.Month, s.Day, s.WeekId)),
                    src.Value.Weeks.Select(w => new WeekDto(w.WeekId, w.DayIds)),
                    src.Value.Days.Select(d => new DayDto(d.DayId, d.Hour, d.Minute, d.ScheduleValue)),
                    src.Value.SpecialDays.Select(sd => new SpecialDayDto(sd.Month, sd.Day, sd.DayId))
                );
        }

        public class SeasonDto
        {
            public SeasonDto(byte month, byte day, byte weekId)
            {
                Month = month;
                Day = day;
                WeekId = weekId;
            }

            public byte Month { get; }

            public byte Day { get; }

            public byte WeekId { get; }
        }

        public class WeekDto
        {
            /// <summary>
            /// DayIds is copied with ToList, so later changes to the source sequence do not reach
            /// this DTO. Given dayIds { 1, 2, 3 }, DayIds is a new three-element list. A null
            /// dayIds throws ArgumentNullException.
            /// </summary>
            public WeekDto(byte weekId, IEnumerable<byte> dayIds)
            {
                WeekId = weekId;
                DayIds = dayIds.ToList();
            }

            public byte WeekId { get; }

            public List<byte> DayIds { get; }
        }

        public class DayDto
        {
            /// <summary>
            /// Stores the four bytes unchanged, with no range checks, so any value from 0 to 255 is
            /// kept as given.
            /// </summary>
            public DayDto(byte dayId, byte hour, byte minute, byte scheduleValue)
            {
                DayId = dayId;
                Hour = hour;
                Minute = minute;
                ScheduleValue = scheduleValue;
            }

            public byte DayId { get; }

            public byte Hour { get; }

            public byte Minute { get; }

            public byte ScheduleValue { get; }
        }

        public class SpecialDayDto
        {
            /// <summary>
            /// Same field order as SeasonDto (month, day), but the third byte refers to a day
            /// entry, not a week.
            /// </summary>
            public SpecialDayDto(byte month, byte day, byte dayId)
            {
                Month = month;
                Day = day;
                DayId = dayId;
            }

            public byte Month { get; }

            public byte Day { get; }

            public byte DayId { get; }
        }

        #endregion
    }
}
