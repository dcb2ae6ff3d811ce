/*
 * Defines the shared vocabulary of the protocol's commands: a large enum of measured and
 * configurable quantities, a small enum of time-write outcomes, and field-only structs for
 * time-write, broadcast time, version and schedule parameters. Every enum member carries a
 * Settings attribute whose argument comes from nameof over a Settings member, so the tag is a
 * compile-time string equal to that member's name, and renaming or deleting that Settings member
 * breaks the build instead of leaving a stale string. The structs have no constructors or checks,
 * so a value made with default has every number at zero, every DateTime at DateTime.MinValue and
 * every enum field at its zero member.
 */
using System;
using Syretec.Mercury.LpWan.Protocol.Commands;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Inside this namespace the simple name ValueType binds to this enum, not to System.ValueType,
    /// because types declared in the enclosing namespace win over those brought in by using
    /// directives; code here that means the runtime base type must write System.ValueType. Members
    /// take implicit sequential int values from 0 to 217, so inserting, removing or reordering a
    /// line shifts the number of every member after it, which matters to anything that stores,
    /// sends or casts the numeric value.
    /// </summary>
    public enum ValueType
    {
        /// <summary>
        /// None is 0, so it is what default(ValueType) and an unassigned field of this type hold.
        /// Its tag names Settings.Uncertain rather than Settings.None, unlike WriteTimeResult.None
        /// further down.
        /// </summary>
        [Settings(nameof(Settings.Uncertain))] None,
        /// <summary>
        /// Each kind of quantity fills a block of 24 members: Import, Export and Q1 to Q4 for the
        /// total, then the same six for L1, L2 and L3 in turn. The active energy block runs from 1
        /// to 24, so EnergyActiveQ2L1 is 1 + 6 + 3 = 10; any code that derives a member by offset
        /// depends on this exact order.
        /// </summary>
        [Settings(nameof(Settings.EnergyActiveImport))] EnergyActiveImport,
        [Settings(nameof(Settings.EnergyActiveExport))] EnergyActiveExport,
        [Settings(nameof(Settings.EnergyActiveQ1))] EnergyActiveQ1,
        [Settings(nameof(Settings.EnergyActiveQ2))] EnergyActiveQ2,
        [Settings(nameof(Settings.EnergyActiveQ3))] EnergyActiveQ3,
        [Settings(nameof(Settings.EnergyActiveQ4))] EnergyActiveQ4,
        [Settings(nameof(Settings.EnergyActiveImportL1))] EnergyActiveImportL1,
        [Settings(nameof(Settings.EnergyActiveExportL1))] EnergyActiveExportL1,
        [Settings(nameof(Settings.EnergyActiveQ1L1))] EnergyActiveQ1L1,
        [Settings(nameof(Settings.EnergyActiveQ2L1))] EnergyActiveQ2L1,
        [Settings(nameof(Settings.EnergyActiveQ3L1))] EnergyActiveQ3L1,
        [Settings(nameof(Settings.EnergyActiveQ4L1))] EnergyActiveQ4L1,
        [Settings(nameof(Settings.EnergyActiveImportL2))] EnergyActiveImportL2,
        [Settings(nameof(Settings.EnergyActiveExportL2))] EnergyActiveExportL2,
        [Settings(nameof(Settings.EnergyActiveQ1L2))] EnergyActiveQ1L2,
        [Settings(nameof(Settings.EnergyActiveQ2L2))] EnergyActiveQ2L2,
        [Settings(nameof(Settings.EnergyActiveQ3L2))] EnergyActiveQ3L2,
        [Settings(nameof(Settings.EnergyActiveQ4L2))] EnergyActiveQ4L2,
        [Settings(nameof(Settings.EnergyActiveImportL3))] EnergyActiveImportL3,
        [Settings(nameof(Settings.EnergyActiveExportL3))] EnergyActiveExportL3,
        [Settings(nameof(Settings.EnergyActiveQ1L3))] EnergyActiveQ1L3,
        [Settings(nameof(Settings.EnergyActiveQ2L3))] EnergyActiveQ2L3,
        [Settings(nameof(Settings.EnergyActiveQ3L3))] EnergyActiveQ3L3,
        [Settings(nameof(Settings.EnergyActiveQ4L3))] EnergyActiveQ4L3,
        /// <summary>
        /// Reactive energy block, 25 to 48, with the same layout: EnergyReactiveExportL2 is 25 + 12
        /// + 1 = 38.
        /// </summary>
        [Settings(nameof(Settings.EnergyReactiveImport))] EnergyReactiveImport,
        [Settings(nameof(Settings.EnergyReactiveExport))] EnergyReactiveExport,
        [Settings(nameof(Settings.EnergyReactiveQ1))] EnergyReactiveQ1,
        [Settings(nameof(Settings.EnergyReactiveQ2))] EnergyReactiveQ2,
        [Settings(nameof(Settings.EnergyReactiveQ3))] EnergyReactiveQ3,
        [Settings(nameof(Settings.EnergyReactiveQ4))] EnergyReactiveQ4,
        [Settings(nameof(Settings.EnergyReactiveImportL1))] EnergyReactiveImportL1,
        [Settings(nameof(Settings.EnergyReactiveExportL1))] EnergyReactiveExportL1,
        [Settings(nameof(Settings.EnergyReactiveQ1L1))] EnergyReactiveQ1L1,
        [Settings(nameof(Settings.EnergyReactiveQ2L1))] EnergyReactiveQ2L1,
        [Settings(nameof(Settings.EnergyReactiveQ3L1))] EnergyReactiveQ3L1,
        [Settings(nameof(Settings.EnergyReactiveQ4L1))] EnergyReactiveQ4L1,
        [Settings(nameof(Settings.EnergyReactiveImportL2))] EnergyReactiveImportL2,
        [Settings(nameof(Settings.EnergyReactiveExportL2))] EnergyReactiveExportL2,
        [Settings(nameof(Settings.EnergyReactiveQ1L2))] EnergyReactiveQ1L2,
        [Settings(nameof(Settings.EnergyReactiveQ2L2))] EnergyReactiveQ2L2,
        [Settings(nameof(Settings.EnergyReactiveQ3L2))] EnergyReactiveQ3L2,
        [Settings(nameof(Settings.EnergyReactiveQ4L2))] EnergyReactiveQ4L2,
        [Settings(nameof(Settings.EnergyReactiveImportL3))] EnergyReactiveImportL3,
        [Settings(nameof(Settings.EnergyReactiveExportL3))] EnergyReactiveExportL3,
        [Settings(nameof(Settings.EnergyReactiveQ1L3))] EnergyReactiveQ1L3,
        [Settings(nameof(Settings.EnergyReactiveQ2L3))] EnergyReactiveQ2L3,
        [Settings(nameof(Settings.EnergyReactiveQ3L3))] EnergyReactiveQ3L3,
        [Settings(nameof(Settings.EnergyReactiveQ4L3))] EnergyReactiveQ4L3,
        /// <summary>
        /// Apparent energy block, 49 to 72, again laid out as six totals followed by six per phase.
        /// </summary>
        [Settings(nameof(Settings.EnergyApparentImport))] EnergyApparentImport,
        [Settings(nameof(Settings.EnergyApparentExport))] EnergyApparentExport,
        [Settings(nameof(Settings.EnergyApparentQ1))] EnergyApparentQ1,
        [Settings(nameof(Settings.EnergyApparentQ2))] EnergyApparentQ2,
        [Settings(nameof(Settings.EnergyApparentQ3))] EnergyApparentQ3,
        [Settings(nameof(Settings.EnergyApparentQ4))] EnergyApparentQ4,
        [Settings(nameof(Settings.EnergyApparentImportL1))] EnergyApparentImportL1,
        [Settings(nameof(Settings.EnergyApparentExportL1))] EnergyApparentExportL1,
        [Settings(nameof(Settings.EnergyApparentQ1L1))] EnergyApparentQ1L1,
        [Settings(nameof(Settings.EnergyApparentQ2L1))] EnergyApparentQ2L1,
        [Settings(nameof(Settings.EnergyApparentQ3L1))] EnergyApparentQ3L1,
        [Settings(nameof(Settings.EnergyApparentQ4L1))] EnergyApparentQ4L1,
        [Settings(nameof(Settings.EnergyApparentImportL2))] EnergyApparentImportL2,
        [Settings(nameof(Settings.EnergyApparentExportL2))] EnergyApparentExportL2,
        [Settings(nameof(Settings.EnergyApparentQ1L2))] EnergyApparentQ1L2,
        [Settings(nameof(Settings.EnergyApparentQ2L2))] EnergyApparentQ2L2,
        [Settings(nameof(Settings.EnergyApparentQ3L2))] EnergyApparentQ3L2,
        [Settings(nameof(Settings.EnergyApparentQ4L2))] EnergyApparentQ4L2,
        [Settings(nameof(Settings.EnergyApparentImportL3))] EnergyApparentImportL3,
        [Settings(nameof(Settings.EnergyApparentExportL3))] EnergyApparentExportL3,
        [Settings(nameof(Settings.EnergyApparentQ1L3))] EnergyApparentQ1L3,
        [Settings(nameof(Settings.EnergyApparentQ2L3))] EnergyApparentQ2L3,
        [Settings(nameof(Settings.EnergyApparentQ3L3))] EnergyApparentQ3L3,
        [Settings(nameof(Settings.EnergyApparentQ4L3))] EnergyApparentQ4L3,
        /// <summary>
        /// These six period energy members, 73 to 78, have only Import and Export for each kind,
        /// with no quadrants or phases, so the 24-member rhythm breaks here.
        /// </summary>
        [Settings(nameof(Settings.EnergyPeriodActiveImport))] EnergyPeriodActiveImport,
        [Settings(nameof(Settings.EnergyPeriodActiveExport))] EnergyPeriodActiveExport,
        [Settings(nameof(Settings.EnergyPeriodReactiveImport))] EnergyPeriodReactiveImport,
        [Settings(nameof(Settings.EnergyPeriodReactiveExport))] EnergyPeriodReactiveExport,
        [Settings(nameof(Settings.EnergyPeriodApparentImport))] EnergyPeriodApparentImport,
        [Settings(nameof(Settings.EnergyPeriodApparentExport))] EnergyPeriodApparentExport,
        /// <summary>
        /// Power blocks repeat the energy layout: active 79 to 102, reactive 103 to 126, apparent
        /// 127 to 150. PowerActiveImport (79) is EnergyActiveImport (1) plus 78, and the same gap
        /// holds for every member of the three blocks.
        /// </summary>
        [Settings(nameof(Settings.PowerActiveImport))] PowerActiveImport,
        [Settings(nameof(Settings.PowerActiveExport))] PowerActiveExport,
        [Settings(nameof(Settings.PowerActiveQ1))] PowerActiveQ1,
        [Settings(nameof(Settings.PowerActiveQ2))] PowerActiveQ2,
        [Settings(nameof(Settings.PowerActiveQ3))] PowerActiveQ3,
        [Settings(nameof(Settings.PowerActiveQ4))] PowerActiveQ4,
        [Settings(nameof(Settings.PowerActiveImportL1))] PowerActiveImportL1,
        [Settings(nameof(Settings.PowerActiveExportL1))] PowerActiveExportL1,
        [Settings(nameof(Settings.PowerActiveQ1L1))] PowerActiveQ1L1,
        [Settings(nameof(Settings.PowerActiveQ2L1))] PowerActiveQ2L1,
        [Settings(nameof(Settings.PowerActiveQ3L1))] PowerActiveQ3L1,
        [Settings(nameof(Settings.PowerActiveQ4L1))] PowerActiveQ4L1,
        [Settings(nameof(Settings.PowerActiveImportL2))] PowerActiveImportL2,
        [Settings(nameof(Settings.PowerActiveExportL2))] PowerActiveExportL2,
        [Settings(nameof(Settings.PowerActiveQ1L2))] PowerActiveQ1L2,
        [Settings(nameof(Settings.PowerActiveQ2L2))] PowerActiveQ2L2,
        [Settings(nameof(Settings.PowerActiveQ3L2))] PowerActiveQ3L2,
        [Settings(nameof(Settings.PowerActiveQ4L2))] PowerActiveQ4L2,
        [Settings(nameof(Settings.PowerActiveImportL3))] PowerActiveImportL3,
        [Settings(nameof(Settings.PowerActiveExportL3))] PowerActiveExportL3,
        [Settings(nameof(Settings.PowerActiveQ1L3))] PowerActiveQ1L3,
        [Settings(nameof(Settings.PowerActiveQ2L3))] PowerActiveQ2L3,
        [Settings(nameof(Settings.PowerActiveQ3L3))] PowerActiveQ3L3,
        [Settings(nameof(Settings.PowerActiveQ4L3))] PowerActiveQ4L3,
        [Settings(nameof(Settings.PowerReactiveImport))] PowerReactiveImport,
        [Settings(nameof(Settings.PowerReactiveExport))] PowerReactiveExport,
        [Settings(nameof(Settings.PowerReactiveQ1))] PowerReactiveQ1,
        [Settings(nameof(Settings.PowerReactiveQ2))] PowerReactiveQ2,
        [Settings(nameof(Settings.PowerReactiveQ3))] PowerReactiveQ3,
        [Settings(nameof(Settings.PowerReactiveQ4))] PowerReactiveQ4,
        [Settings(nameof(Settings.PowerReactiveImportL1))] PowerReactiveImportL1,
        [Settings(nameof(Settings.PowerReactiveExportL1))] PowerReactiveExportL1,
        [Settings(nameof(Settings.PowerReactiveQ1L1))] PowerReactiveQ1L1,
        [Settings(nameof(Settings.PowerReactiveQ2L1))] PowerReactiveQ2L1,
        [Settings(nameof(Settings.PowerReactiveQ3L1))] PowerReactiveQ3L1,
        [Settings(nameof(Settings.PowerReactiveQ4L1))] PowerReactiveQ4L1,
        [Settings(nameof(Settings.PowerReactiveImportL2))] PowerReactiveImportL2,
        [Settings(nameof(Settings.PowerReactiveExportL2))] PowerReactiveExportL2,
        [Settings(nameof(Settings.PowerReactiveQ1L2))] PowerReactiveQ1L2,
        [Settings(nameof(Settings.PowerReactiveQ2L2))] PowerReactiveQ2L2,
        [Settings(nameof(Settings.PowerReactiveQ3L2))] PowerReactiveQ3L2,
        [Settings(nameof(Settings.PowerReactiveQ4L2))] PowerReactiveQ4L2,
        [Settings(nameof(Settings.PowerReactiveImportL3))] PowerReactiveImportL3,
        [Settings(nameof(Settings.PowerReactiveExportL3))] PowerReactiveExportL3,
        [Settings(nameof(Settings.PowerReactiveQ1L3))] PowerReactiveQ1L3,
        [Settings(nameof(Settings.PowerReactiveQ2L3))] PowerReactiveQ2L3,
        [Settings(nameof(Settings.PowerReactiveQ3L3))] PowerReactiveQ3L3,
        [Settings(nameof(Settings.PowerReactiveQ4L3))] PowerReactiveQ4L3,
        [Settings(nameof(Settings.PowerApparentImport))] PowerApparentImport,
        [Settings(nameof(Settings.PowerApparentExport))] PowerApparentExport,
        [Settings(nameof(Settings.PowerApparentQ1))] PowerApparentQ1,
        [Settings(nameof(Settings.PowerApparentQ2))] PowerApparentQ2,
        [Settings(nameof(Settings.PowerApparentQ3))] PowerApparentQ3,
        [Settings(nameof(Settings.PowerApparentQ4))] PowerApparentQ4,
        [Settings(nameof(Settings.PowerApparentImportL1))] PowerApparentImportL1,
        [Settings(nameof(Settings.PowerApparentExportL1))] PowerApparentExportL1,
        [Settings(nameof(Settings.PowerApparentQ1L1))] PowerApparentQ1L1,
        [Settings(nameof(Settings.PowerApparentQ2L1))] PowerApparentQ2L1,
        [Settings(nameof(Settings.PowerApparentQ3L1))] PowerApparentQ3L1,
        [Settings(nameof(Settings.PowerApparentQ4L1))] PowerApparentQ4L1,
        [Settings(nameof(Settings.PowerApparentImportL2))] PowerApparentImportL2,
        [Settings(nameof(Settings.PowerApparentExportL2))] PowerApparentExportL2,
        [Settings(nameof(Settings.PowerApparentQ1L2))] PowerApparentQ1L2,
        [Settings(nameof(Settings.PowerApparentQ2L2))] PowerApparentQ2L2,
        [Settings(nameof(Settings.PowerApparentQ3L2))] PowerApparentQ3L2,
        [Settings(nameof(Settings.PowerApparentQ4L2))] PowerApparentQ4L2,
        [Settings(nameof(Settings.PowerApparentImportL3))] PowerApparentImportL3,
        [Settings(nameof(Settings.PowerApparentExportL3))] PowerApparentExportL3,
        [Settings(nameof(Settings.PowerApparentQ1L3))] PowerApparentQ1L3,
        [Settings(nameof(Settings.PowerApparentQ2L3))] PowerApparentQ2L3,
        [Settings(nameof(Settings.PowerApparentQ3L3))] PowerApparentQ3L3,
        [Settings(nameof(Settings.PowerApparentQ4L3))] PowerApparentQ4L3,
        /// <summary>
        /// Period average power (151 to 156) and period maximum power (157 to 162) follow the
        /// six-member Import/Export pattern of the period energy group.
        /// </summary>
        [Settings(nameof(Settings.PowerPeriodAverageActiveImport))] PowerPeriodAverageActiveImport,
        [Settings(nameof(Settings.PowerPeriodAverageActiveExport))] PowerPeriodAverageActiveExport,
        [Settings(nameof(Settings.PowerPeriodAverageReactiveImport))] PowerPeriodAverageReactiveImport,
        [Settings(nameof(Settings.PowerPeriodAverageReactiveExport))] PowerPeriodAverageReactiveExport,
        [Settings(nameof(Settings.PowerPeriodAverageApparentImport))] PowerPeriodAverageApparentImport,
        [Settings(nameof(Settings.PowerPeriodAverageApparentExport))] PowerPeriodAverageApparentExport,
        [Settings(nameof(Settings.PowerPeriodMaxActiveImport))] PowerPeriodMaxActiveImport,
        [Settings(nameof(Settings.PowerPeriodMaxActiveExport))] PowerPeriodMaxActiveExport,
        [Settings(nameof(Settings.PowerPeriodMaxReactiveImport))] PowerPeriodMaxReactiveImport,
        [Settings(nameof(Settings.PowerPeriodMaxReactiveExport))] PowerPeriodMaxReactiveExport,
        [Settings(nameof(Settings.PowerPeriodMaxApparentImport))] PowerPeriodMaxApparentImport,
        [Settings(nameof(Settings.PowerPeriodMaxApparentExport))] PowerPeriodMaxApparentExport,
        /// <summary>
        /// From here to the end, members are single quantities, angles, states, limits and clock
        /// values with no regular block layout; CurrentL1 is 163.
        /// </summary>
        [Settings(nameof(Settings.CurrentL1))] CurrentL1,
        [Settings(nameof(Settings.CurrentL2))] CurrentL2,
        [Settings(nameof(Settings.CurrentL3))] CurrentL3,
        [Settings(nameof(Settings.CurrentNeutral))] CurrentNeutral,
        [Settings(nameof(Settings.VoltageL1))] VoltageL1,
        [Settings(nameof(Settings.VoltageL2))] VoltageL2,
        [Settings(nameof(Settings.VoltageL3))] VoltageL3,
        [Settings(nameof(Settings.VoltageNeutral))] VoltageNeutral,
        [Settings(nameof(Settings.PowerFactor))] PowerFactor,
        [Settings(nameof(Settings.PowerFactorL1))] PowerFactorL1,
        [Settings(nameof(Settings.PowerFactorL2))] PowerFactorL2,
        [Settings(nameof(Settings.PowerFactorL3))] PowerFactorL3,
        /// <summary>
        /// Line-to-line voltages use the pair suffixes L12, L23 and L13 in that order, while the
        /// angle members below spell out both phases in full.
        /// </summary>
        [Settings(nameof(Settings.VoltageL12))] VoltageL12,
        [Settings(nameof(Settings.VoltageL23))] VoltageL23,
        [Settings(nameof(Settings.VoltageL13))] VoltageL13,
        [Settings(nameof(Settings.Frequency))] Frequency,
        [Settings(nameof(Settings.Temperature))] Temperature,
        [Settings(nameof(Settings.AngleCurrentL1VoltageL1))] AngleCurrentL1VoltageL1,
        [Settings(nameof(Settings.AngleCurrentL2VoltageL2))] AngleCurrentL2VoltageL2,
        [Settings(nameof(Settings.AngleCurrentL3VoltageL3))] AngleCurrentL3VoltageL3,
        [Settings(nameof(Settings.AngleCurrentL1CurrentL2))] AngleCurrentL1CurrentL2,
        [Settings(nameof(Settings.AngleCurrentL2CurrentL3))] AngleCurrentL2CurrentL3,
        [Settings(nameof(Settings.AngleCurrentL1CurrentL3))] AngleCurrentL1CurrentL3,
        [Settings(nameof(Settings.AngleVoltageL1VoltageL2))] AngleVoltageL1VoltageL2,
        [Settings(nameof(Settings.AngleVoltageL2VoltageL3))] AngleVoltageL2VoltageL3,
        [Settings(nameof(Settings.AngleVoltageL1VoltageL3))] AngleVoltageL1VoltageL3,
        [Settings(nameof(Settings.AngleCurrentShiftL1))] AngleCurrentShiftL1,
        [Settings(nameof(Settings.AngleCurrentShiftL2))] AngleCurrentShiftL2,
        [Settings(nameof(Settings.AngleCurrentShiftL3))] AngleCurrentShiftL3,
        [Settings(nameof(Settings.AngleVoltageShiftL1))] AngleVoltageShiftL1,
        [Settings(nameof(Settings.AngleVoltageShiftL2))] AngleVoltageShiftL2,
        [Settings(nameof(Settings.AngleVoltageShiftL3))] AngleVoltageShiftL3,
        [Settings(nameof(Settings.CurrentDifferentL1))] CurrentDifferentL1,
        [Settings(nameof(Settings.CurrentDifferentL2))] CurrentDifferentL2,
        [Settings(nameof(Settings.CurrentDifferentL3))] CurrentDifferentL3,
        [Settings(nameof(Settings.VoltageDistortL1))] VoltageDistortL1,
        [Settings(nameof(Settings.VoltageDistortL2))] VoltageDistortL2,
        [Settings(nameof(Settings.VoltageDistortL3))] VoltageDistortL3,
        [Settings(nameof(Settings.EnergyLossLine))] EnergyLossLine,
        [Settings(nameof(Settings.EnergyLossTransformer))] EnergyLossTransformer,
        [Settings(nameof(Settings.LoadState))] LoadState,
        [Settings(nameof(Settings.MeterState))] MeterState,
        /// <summary>
        /// The limit members alternate between a plain and a Period variant for each kind and
        /// direction, taking values 205 to 212.
        /// </summary>
        [Settings(nameof(Settings.PowerLimitActiveImport))] PowerLimitActiveImport,
        [Settings(nameof(Settings.PowerLimitPeriodActiveImport))] PowerLimitPeriodActiveImport,
        [Settings(nameof(Settings.PowerLimitActiveExport))] PowerLimitActiveExport,
        [Settings(nameof(Settings.PowerLimitPeriodActiveExport))] PowerLimitPeriodActiveExport,
        [Settings(nameof(Settings.PowerLimitReactiveImport))] PowerLimitReactiveImport,
        [Settings(nameof(Settings.PowerLimitPeriodReactiveImport))] PowerLimitPeriodReactiveImport,
        [Settings(nameof(Settings.PowerLimitReactiveExport))] PowerLimitReactiveExport,
        [Settings(nameof(Settings.PowerLimitPeriodReactiveExport))] PowerLimitPeriodReactiveExport,
        [Settings(nameof(Settings.LcdSwitchPeriod))] LcdSwitchPeriod,
        [Settings(nameof(Settings.TrafficDay))] TrafficDay,
        [Settings(nameof(Settings.Date))] Date,
        [Settings(nameof(Settings.Time))] Time,
        /// <summary>
        /// ActiveChannel is the last member, value 217. The trailing comma lets a member be
        /// appended without touching this line, and appending at the end is the only edit that
        /// keeps every existing numeric value.
        /// </summary>
        [Settings(nameof(Settings.ActiveChannel))] ActiveChannel,
    }

    /// <summary>
    /// Parameters for a time write. MaxShiftTime is unsigned 32-bit (up to 4,294,967,295), while
    /// MinShiftTime and MaxChannelDelay are unsigned 16-bit (up to 65,535), so a minimum above
    /// 65,535 cannot be expressed. Nothing here enforces MinShiftTime ≤ MaxShiftTime, and a default
    /// value carries all three as 0.
    /// </summary>
    public struct WriteTimeParams
    {
        public uint MaxShiftTime;
        public ushort MinShiftTime;
        public ushort MaxChannelDelay;
    }

    /// <summary>
    /// Same two shift limits as WriteTimeParams, with the same widths, but no channel delay.
    /// </summary>
    public struct WriteTimeParams2
    {
        public uint MaxShiftTime;
        public ushort MinShiftTime;
    }

    /// <summary>
    /// Outcome of a time write. None is 0, so a default WriteTimeResultParams reports None rather
    /// than Good.
    /// </summary>
    public enum WriteTimeResult
    {
        /// <summary>
        /// Settings.None here is a different Settings member from the Settings.Uncertain that tags
        /// ValueType.None.
        /// </summary>
        [Settings(nameof(Settings.None))] None,
        [Settings(nameof(Settings.Good))] Good,
        [Settings(nameof(Settings.ShiftTimeMin))] ShiftTimeMin,
    }

    /// <summary>
    /// Result of a time write. ShiftTime is signed 64-bit, so it can hold a negative shift, and any
    /// uint MaxShiftTime converts to long without loss when the two are compared. ChannelDelay is
    /// unsigned 16-bit, like MaxChannelDelay in WriteTimeParams.
    /// </summary>
    public struct WriteTimeResultParams
    {
        public DateTime WriteTime;
        public WriteTimeResult WriteResult;
        public Int64 ShiftTime;
        public UInt16 ChannelDelay;
    }

    /// <summary>
    /// Broadcast variant: it carries the time to set in WriteTime alongside the same shift limits.
    /// Left at default, WriteTime is DateTime.MinValue with Kind Unspecified, so the caller must
    /// assign it before use.
    /// </summary>
    public struct WriteTimeBroadcastParams
    {
        public uint MaxShiftTime;
        public ushort MinShiftTime;
        public DateTime WriteTime;
    }

    /// <summary>
    /// Inside this namespace Version means this struct, not System.Version, for the same reason as
    /// ValueType. Each part is a byte, so 0 to 255. There is no Revision field and no comparison
    /// operator, so two versions must be ordered by comparing Major, then Minor, then Build.
    /// </summary>
    public struct Version
    {
        public Byte Major;
        public Byte Minor;
        public Byte Build;
    }

    /// <summary>
    /// The four counts are bytes, so each part of a schedule can number at most 255 entries, and
    /// nothing here checks them against any data. ScheduleCrc is a 16-bit field, 0 to 65,535.
    /// </summary>
    public struct WriteScheduleParams
    {
        public Byte CountSeasons;
        public Byte CountWeeks;
        public Byte CountDays;
        public Byte CountSpecialDays;
        public UInt16 ScheduleCrc;
    }
}
