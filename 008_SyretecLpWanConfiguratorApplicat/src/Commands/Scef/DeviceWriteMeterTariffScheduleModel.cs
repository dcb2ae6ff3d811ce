/*
 * Carries a tariff schedule write request: target device and meter, a password, and four lists of
 * seasons, weeks, day switch points and special days, each item an immutable nested record set
 * through its constructor. ExtractScheduleParams turns these lists into the protocol's
 * ScheduleParams<byte>, one array per list in the same order, which the write handler sends to the
 * meter. Values are copied field by field as given; ids in one list are not checked against
 * another.
 */
using Syretec.LpWan.Configurator.Validation;
using Syretec.Mercury.LpWan.Protocol;
using MediatR;
using System.Collections.Generic;
using System.Linq;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class DeviceWriteMeterTariffScheduleModel
    {
        public int DeviceId { get; set; }

        public byte MeterId { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// ExtractScheduleParams reads all four lists, so each must be non-null, though any may be
        /// empty.
        /// </summary>
        public List<SeasonModel> Seasons { get; set; }
        public List<WeekModel> Weeks { get; set; }
        public List<DayModel> Days { get; set; }
        public List<SpecialDayModel> SpecialDays { get; set; }

        public ValidationResult Validate()
        {
            return new ValidationResult();
        }

        /// <summary>
        /// A season entry: month, day and the WeekId it uses.
        /// </summary>
        public class SeasonModel
        {
            public SeasonModel(byte month,
                byte day,
                byte weekId)
            {
                Month = month;
                Day = day;
                WeekId = weekId;
            }
            public byte Month { get; }
            public byte Day { get; }
            public byte WeekId { get; }
        }

        /// <summary>
        /// A week entry: WeekId and its list of day ids.
        /// </summary>
        public class WeekModel
        {
            public WeekModel(byte weekId,
                IEnumerable<byte> dayIds)
            {
                WeekId = weekId;
                // ToList takes a copy, so later changes to the passed sequence do not reach this
                // model.
                DayIds = dayIds.ToList();
            }
            public byte WeekId { get; }
            public List<byte> DayIds { get; }
        }

        /// <summary>
        /// One day entry: DayId, the hour and minute, and the schedule value at that point.
        /// </summary>
        public class DayModel
        {
            public DayModel(byte dayId,
                byte hour,
                byte minute,
                byte scheduleValue)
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

        /// <summary>
        /// A special day entry: month, day and the DayId it uses.
        /// </summary>
        public class SpecialDayModel
        {
            public SpecialDayModel(byte month, byte day, byte dayId)
            {
                Month = month;
                Day = day;
                DayId = dayId;
            }
            public byte Month { get; }
            public byte Day { get; }
            public byte DayId { get; }
        }

        /// <summary>
        /// Maps each list item one to one onto its protocol counterpart and materializes arrays, so
        /// the result no longer depends on the model's lists; DayIds are copied again into a new
        /// array.
        /// </summary>
        public ScheduleParams<byte> ExtractScheduleParams()
        {
            return new ScheduleParams<byte>
            {
                Seasons = Seasons.Select(s => new ScheduleSeasonParams
                {
                    Day = s.Day,
                    Month = s.Month,
                    WeekId = s.WeekId
                }).ToArray(),
                Weeks = Weeks.Select(s => new ScheduleWeekParams
                {
                    WeekId = s.WeekId,
                    DayIds = s.DayIds.ToArray()
                }).ToArray(),
                Days = Days.Select(d => new ScheduleDayParams<byte>
                {
                    DayId = d.DayId,
                    Hour = d.Hour,
                    Minute = d.Minute,
                    ScheduleValue = d.ScheduleValue
                }).ToArray(),
                SpecialDays = SpecialDays.Select(sd => new ScheduleSpecialParams
                {
                    DayId = sd.DayId,
                    Month = sd.Month,
                    Day = sd.Day
                }).ToArray()
            };
        }

    }
}
