// Stand-in for one meter behind the LPWAN module stand-in: keeps its values in memory and answers
// the module's meter commands with the project's ProtocolServer codec.
using System;
using System.Collections.Generic;
using System.Linq;
using Syretec.Mercury.LpWan.Protocol;
using ValueType = Syretec.Mercury.LpWan.Protocol.ValueType;

namespace LpWanDevice
{
    public sealed class MeterStandIn
    {
        public MeterStandIn(string serial)
        {
            Serial = serial;
        }

        public string Serial { get; }
        public TimeSpan ClockShift { get; set; }
        public MeterStateParams State { get; set; } = new MeterStateParams { CurrentTariff = 1, TimeSyncType = TimeSyncType.None };

        public Dictionary<ValueType, double[]> Instants { get; } = new Dictionary<ValueType, double[]>
        {
            { ValueType.EnergyActiveImport, new[] { 1234.5 } },
            { ValueType.EnergyActiveExport, new[] { 12.5 } },
            { ValueType.EnergyReactiveImport, new[] { 321.25 } },
            { ValueType.EnergyReactiveExport, new[] { 2.5 } },
            { ValueType.VoltageL1, new[] { 230.1 } },
            { ValueType.CurrentL1, new[] { 5.25 } },
            { ValueType.Frequency, new[] { 50.0 } },
            { ValueType.LoadState, new[] { (double)LoadState.LoadOn } },
            { ValueType.PowerLimitActiveImport, new[] { 15.0 } },
            { ValueType.PowerLimitPeriodActiveImport, new[] { 30.0 } }
        };

        public ScheduleParams<byte> TariffSchedule { get; set; } = new ScheduleParams<byte>
        {
            Seasons = new[] { new ScheduleSeasonParams { Month = 1, Day = 1, WeekId = 1 } },
            Weeks = new[] { new ScheduleWeekParams { WeekId = 1, DayIds = new byte[] { 1, 1, 1, 1, 1, 1, 1 } } },
            Days = new[] { new ScheduleDayParams<byte> { DayId = 1, Hour = 7, Minute = 0, ScheduleValue = 1 }, new ScheduleDayParams<byte> { DayId = 1, Hour = 23, Minute = 0, ScheduleValue = 2 } },
            SpecialDays = new ScheduleSpecialParams[0]
        };

        public List<EventParams> Events { get; } = new List<EventParams>
        {
            new EventParams { EventInfo = new EventInfo { JournalType = JournalType.PowerSupply, EventCode = 1 }, Time = DateTime.Today.AddHours(-5) }
        };

        /// <summary>Archive 1: month energy, 2: day energy, 3: the 30-minute power profile.</summary>
        public ArchiveParams[] Archives { get; } =
        {
            new ArchiveParams { Period = new Period { Type = PeriodType.Months, Value = 1 }, ValueTypes = new[] { ValueType.EnergyActiveImport, ValueType.EnergyActiveExport } },
            new ArchiveParams { Period = new Period { Type = PeriodType.Days, Value = 1 }, ValueTypes = new[] { ValueType.EnergyActiveImport, ValueType.EnergyActiveExport } },
            new ArchiveParams { Period = new Period { Type = PeriodType.Minutes, Value = 30 }, ValueTypes = new[] { ValueType.PowerPeriodAverageActiveImport, ValueType.PowerPeriodAverageReactiveImport, ValueType.PowerPeriodAverageReactiveExport } }
        };

        private DateTime Now => DateTime.Now + ClockShift;

        internal byte[] Answer(ProtocolServer protocol, byte[] command, LpWanModuleStandIn module)
        {
            if (!protocol.DecodeHeader(command, out var header)) return null;
            var now = Now;
            switch (header.Command)
            {
                case CommandToMeter.ReadMeterState:
                    return protocol.CommandMeterState(now, State);
                case CommandToMeter.ReadMeterPassport:
                    return protocol.CommandMeterPassport(now, new MeterPassport
                    {
                        MetrologyVersion = new Syretec.Mercury.LpWan.Protocol.Version { Major = 1, Minor = 2, Build = 3 },
                        CommunicateVersion = new Syretec.Mercury.LpWan.Protocol.Version { Major = 2, Minor = 0, Build = 1 },
                        CreatedDate = new DateTime(2020, 1, 15),
                        Archives = Archives,
                        InstantValues = Instants.Keys.ToArray(),
                        WritableInstants = new[] { ValueType.PowerLimitActiveImport, ValueType.PowerLimitPeriodActiveImport },
                        Params = new PassportParam[0]
                    });
                case CommandToMeter.ReadInstants:
                    if (!protocol.DecodeReadInstantaneous(command, out _, out var types)) return null;
                    var asked = types.Length == 0 ? Instants.Keys.ToArray() : types.Where(Instants.ContainsKey).ToArray();
                    return protocol.CommandReadInstantaneous(now, asked.Select(t => new InstantaneousValue { ValueType = t, Values = Instants[t] }).ToArray());
                case CommandToMeter.ReadArchive:
                    if (!protocol.DecodeReadArchive(command, out _, out var start, out var end, out var maxCount, out var archiveNumber)) return null;
                    if (archiveNumber < 1 || archiveNumber > Archives.Length) return LpWanModuleStandIn.Error(CommandFromMeter.Archive, ErrorCode.IncorrectCommandParams);
                    var archive = Archives[archiveNumber - 1];
                    return protocol.CommandReadArchive(now, archiveNumber, archive.Period, ArchiveValues(archive, start, end, maxCount));
                case CommandToMeter.ReadEvents:
                    if (!protocol.DecodeReadEvents(command, out _, out var from, out var to, out var maxEvents, out var journal)) return null;
                    var events = Events.Where(e => e.EventInfo.JournalType == journal && e.Time >= from && e.Time <= to).Take(maxEvents).ToArray();
                    return protocol.CommandReadEvents(now, new EventsParams { EventCause = EventCause.None, LastTransferTime = now, Events = events });
                case CommandToMeter.ReadTariffSchedule:
                    return protocol.CommandReadTariffSchedule(now, TariffSchedule);
            }

            // The writes carry the write password's CRC.
            switch (header.Command)
            {
                case CommandToMeter.WriteTimeStart:
                    if (!protocol.DecodeWriteTimeStart(command, out _, out var crc, out var timeParams)) return null;
                    if (!module.PasswordFits(crc)) return LpWanModuleStandIn.Error(CommandFromMeter.ResultWriteTimeStart, ErrorCode.IncorrectPassword);
                    return protocol.CommandWriteTimeStart(now, timeParams);
                case CommandToMeter.WriteTimeEnd:
                    if (!protocol.DecodeWriteTimeEnd(command, out _, out crc, out var time)) return null;
                    if (!module.PasswordFits(crc)) return LpWanModuleStandIn.Error(CommandFromMeter.ResultWriteTimeEnd, ErrorCode.IncorrectPassword);
                    var shift = time - now;
                    ClockShift += shift;
                    return protocol.CommandWriteTimeEnd(Now, new WriteTimeResultParams { WriteTime = time, WriteResult = WriteTimeResult.Good, ShiftTime = (long)shift.TotalSeconds });
                case CommandToMeter.WriteLoadState:
                    if (!protocol.DecodeWriteLoadState(command, out _, out crc, out var loadState)) return null;
                    if (!module.PasswordFits(crc)) return LpWanModuleStandIn.Error(CommandFromMeter.ResultWriteLoadState, ErrorCode.IncorrectPassword);
                    Instants[ValueType.LoadState] = new[] { (double)loadState.LoadState };
                    return protocol.CommandWriteLoadState(now, loadState);
                case CommandToMeter.WriteInstants:
                    if (!protocol.DecodeWriteInstants(command, out _, out crc, out var values)) return null;
                    if (!module.PasswordFits(crc)) return LpWanModuleStandIn.Error(CommandFromMeter.ResultWriteInstants, ErrorCode.IncorrectPassword);
                    foreach (var value in values) Instants[value.ValueType] = value.Values;
                    return protocol.CommandWriteInstants(now, values.Select(v => v.ValueType).ToArray());
                case CommandToMeter.WriteTariffSchedule:
                    if (!protocol.DecodeWriteTariffSchedule(command, out _, out crc, out var startTime, out var schedule)) return null;
                    if (!module.PasswordFits(crc)) return LpWanModuleStandIn.Error(CommandFromMeter.ResultWriteTariffSchedule, ErrorCode.IncorrectPassword);
                    TariffSchedule = schedule;
                    return protocol.CommandWriteTariffSchedule(now, startTime, new WriteScheduleParams
                    {
                        CountSeasons = (byte)schedule.Seasons.Length,
                        CountWeeks = (byte)schedule.Weeks.Length,
                        CountDays = (byte)schedule.Days.Length,
                        CountSpecialDays = (byte)schedule.SpecialDays.Length,
                        ScheduleCrc = ProtocolSchedule.GetScheduleCrc(schedule)
                    });
                default:
                    return LpWanModuleStandIn.Error(CommandFromMeter.None, ErrorCode.UnknownCommand);
            }
        }

        /// <summary>Values at each period step from start (at most maxCount, not past end), growing with time.</summary>
        private ArchiveValue[] ArchiveValues(ArchiveParams archive, DateTime start, DateTime end, byte maxCount)
        {
            var result = new List<ArchiveValue>();
            var time = start;
            for (int i = 0; i < maxCount && time <= end && time <= Now; i++)
            {
                foreach (var type in archive.ValueTypes)
                    result.Add(new ArchiveValue { Time = time, ValueType = type, Quality = ValueQuality.Good, Values = new[] { Math.Round((time - new DateTime(2020, 1, 1)).TotalHours / 10.0, 1) } });
                time = archive.Period.Type == PeriodType.Months ? time.AddMonths(archive.Period.Value)
                    : archive.Period.Type == PeriodType.Days ? time.AddDays(archive.Period.Value)
                    : time.AddMinutes(archive.Period.Value);
            }
            return result.ToArray();
        }
    }
}
