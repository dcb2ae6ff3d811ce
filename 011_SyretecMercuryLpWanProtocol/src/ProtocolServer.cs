/*
 * Implements the meter side of the LPWAN command protocol: it parses command bodies sent to the
 * meter and builds the matching reply bodies. Each command-specific decoder starts at offset zero
 * and reads the one-byte command code through DataToCommandHeaderToMeter. It then rejects any
 * other code and reads its fields in a fixed order, returning false as soon as one read fails.
 * Every Command method fills a 100-byte scratch buffer, starting with the reply header (time,
 * reply code, error code), appends its payload and returns only the written bytes through
 * ValueUtils.GetData. CreatePackages and DecodeCommand pass bodies to and from the ProtocolBase
 * package overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syretec.Types;
namespace Syretec.Mercury.LpWan.Protocol {
    /// <summary>
    /// Declares no fields of its own, so its methods share state only through inherited members
    /// such as FirstHigh, which nearly every multi-byte read and write here receives.
    /// </summary>
    public class ProtocolServer : ProtocolBase {
        /// <summary>
        /// Forwards to the ProtocolBase overload with its leading flag fixed to false;
        /// DecodeCommand fixes the same flag to false.
        /// </summary>
        public List<byte[]> CreatePackages(CommandParams commandParams, byte[] command) {
            return CreatePackages(false, commandParams, command);
        }

        /// <summary>
        /// The package list and passwordDecrypt go to ProtocolBase unchanged, and its return value
        /// and both outputs are handed back as they are.
        /// </summary>
        public bool DecodeCommand(List<PackageParams> packages, string passwordDecrypt, out PackageParams firstPackage, out byte[] command) {
            return DecodeCommand(false, packages, passwordDecrypt, out firstPackage, out command);
        }

        /// <summary>
        /// Reads only the leading command code and, unlike the command-specific decoders, does not
        /// compare it with any expected command, so header.Command can be inspected first.
        /// </summary>
        public bool DecodeHeader(byte[] command, out CommandHeaderToMeter header) {
            // The out call below assigns header again in every case, because
            // DataToCommandHeaderToMeter creates a new header before it reads anything.
            header = new CommandHeaderToMeter();
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            return true;
        }

        /// <summary>
        /// Builds a reply that is the header alone, with no payload, so the reply code and the
        /// ErrorCode sent are exactly those the caller put in the header.
        /// </summary>
        public byte[] CommandError(CommandHeaderFromMeter header) {
            int offset = 0;
            // The same fixed-size scratch buffer is used by every encoder; offset counts the bytes
            // written so far, and GetData at the end cuts the result to that length.
            byte[] data = new byte[100];
            // data and offset are passed by ref, so after this call offset points just past the
            // header and the payload writers continue from there.
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Acknowledges a command with a header-only body that carries NoError and the reply code
        /// the caller chooses.
        /// </summary>
        public byte[] CommandSuccess(DateTime meterTime, CommandFromMeter commandFromMeter) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter { 
                DateTime = meterTime, 
                Command = commandFromMeter, 
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// The ReadMeterState request has no fields after its command code. When a different code
        /// arrives it returns false, but header still holds the code that was read, and the other
        /// decoders behave the same way.
        /// </summary>
        public bool DecodeMeterState(byte[] command, out CommandHeaderToMeter header) {
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.ReadMeterState)
                return false;
            return true;
        }

        /// <summary>
        /// Reply layout after the header: state (16 bits), current tariff (1 byte), last
        /// configuration time, time sync type (1 byte), last sync time.
        /// </summary>
        public byte[] CommandMeterState(DateTime meterTime, MeterStateParams meterState) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.MeterState,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            // The casts keep only the low bits of each value: State is cut to 16 bits and
            // TimeSyncType to 8.
            ValueUtils.UInt16ToData((ushort)meterState.State, ref data, ref offset, FirstHigh);
            ValueUtils.ByteToData(meterState.CurrentTariff, ref data, ref offset);
            ProtocolHelper.DateTimeToData(meterState.LastConfig, ref data, ref offset, FirstHigh);
            ValueUtils.ByteToData((byte)meterState.TimeSyncType, ref data, ref offset);
            ProtocolHelper.DateTimeToData(meterState.LastSyncTime, ref data, ref offset, FirstHigh);
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// The ReadMeterPassport request, like ReadMeterState, carries nothing after the command
        /// code.
        /// </summary>
        public bool DecodeMeterPassport(byte[] command, out CommandHeaderToMeter header) {
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.ReadMeterPassport)
                return false;
            return true;
        }

        /// <summary>
        /// Reply layout: metrology and communication versions, creation date, then four lists
        /// (archives, instant value types, writable instant types, passport parameters), each with
        /// a one-byte count in front.
        /// </summary>
        public byte[] CommandMeterPassport(DateTime meterTime, MeterPassport passport) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.MeterPassport,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            VersionToData(passport.MetrologyVersion, ref data, ref offset);
            VersionToData(passport.CommunicateVersion, ref data, ref offset);
            ProtocolHelper.DateTimeToData(passport.CreatedDate, ref data, ref offset, FirstHigh);
            // The count is cast to byte and the loop then uses that cast value, so the count and
            // the entries always agree. A list of 300 archives, for example, would be announced
            // and written as 44 entries.
            byte countArchives = (byte)passport.Archives.Length();
            ValueUtils.ByteToData(countArchives, ref data, ref offset);
            for (int i = 0; i < countArchives; i++) {
                ProtocolHelper.ArchiveParamsToData(passport.Archives[i], ref data, ref offset, FirstHigh);
            }
            byte countInstants = (byte)passport.InstantValues.Length();
            ValueUtils.ByteToData(countInstants, ref data, ref offset);
            for (int i = 0; i < countInstants; i++) {
                // Instant value types are sent as one byte each, taken from the enum value.
                ValueUtils.ByteToData((byte)passport.InstantValues[i], ref data, ref offset);
            }
            // countInstants is reused for the writable list and is recomputed from its own length
            // before being written.
            countInstants = (byte)passport.WritableInstants.Length();
            ValueUtils.ByteToData(countInstants, ref data, ref offset);
            for (int i = 0; i < countInstants; i++) {
                ValueUtils.ByteToData((byte)passport.WritableInstants[i], ref data, ref offset);
            }
            // Each passport parameter is self-delimiting, because PassportParamToData writes a
            // type byte and a length byte before its value.
            byte countPassportParams = (byte)passport.Params.Length();
            ValueUtils.ByteToData(countPassportParams, ref data, ref offset);
            for (int i = 0; i < countPassportParams; i++) {
                PassportParamToData(passport.Params[i], ref data, ref offset);
            }
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Request layout after the command code: start time, end time, maximum record count,
        /// archive number. The outputs are set first so they have defined values on an early false;
        /// a field decoded before the failing read keeps its decoded value.
        /// </summary>
        public bool DecodeReadArchive(byte[] command, out CommandHeaderToMeter header, out DateTime startTime,
            out DateTime endTime, out byte maxCount, out byte archiveNumber) {
            startTime = new DateTime();
            endTime = new DateTime();
            maxCount = 0;
            archiveNumber = 0;
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.ReadArchive)
                return false;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out startTime))
                return false;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out endTime))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out maxCount))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out archiveNumber))
                return false;
            return true;
        }

        /// <summary>
        /// Reply layout: archive number, count of distinct timestamps and, only if there are
        /// records, the earliest time, the period and then the records grouped by value type.
        /// </summary>
        public byte[] CommandReadArchive(DateTime meterTime, byte archiveNumber, Period period,
            ArchiveValue[] archiveValues) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.Archive,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);

            // In the count that follows, records sharing a Time are counted once. For example,
            // three records at 10:00 and two at 10:30 give 2.
            ValueUtils.ByteToData(archiveNumber, ref data, ref offset);

            // Кол. временных отсчетов.
            ValueUtils.ByteToData(
                (byte)
                archiveValues.Select(v => v.Time)
                    .Distinct()
                    .Count(),
                ref data,
                ref offset);

            // With an empty array the body ends after that count byte, which is 0. No start time,
            // period or group count is written.
            if (archiveValues.Length > 0) {
                // Начальный временной отсчет.
                ProtocolHelper.DateTimeToData(archiveValues
                    .OrderBy(v => v.Time)
                    .ToList()[0]
                    .Time,
                    ref data,
                    ref offset,
                    FirstHigh);
                // Only the earliest time and this period are sent; the records below carry no time
                // of their own.
                ProtocolHelper.PeriodToData(period, ref data, ref offset, FirstHigh);

                // GroupBy keeps groups in the order each ValueType first appears. The query is
                // deferred, so Count() and the foreach each evaluate it over the same array and
                // see the same groups.
                var valuesByTypes = archiveValues.GroupBy(v => v.ValueType);

                // Group count as one byte, followed for each group by its ValueType byte and its
                // records.
                ValueUtils.ByteToData((byte)valuesByTypes.Count(), ref data, ref offset);
                foreach (var valuesByType in valuesByTypes) {
                    ValueUtils.ByteToData((byte)valuesByType.Key, ref data, ref offset);
                    // Within a group, records keep their input order, not time order.
                    foreach (var item in valuesByType) {
                        ValueUtils.ByteToData((byte)item.Quality, ref data, ref offset);
                        // Remembers where the length byte goes and writes a zero placeholder,
                        // because the size of the values is known only after they are encoded.
                        int offsetCountBytes = offset;
                        ValueUtils.ByteToData((byte)0, ref data, ref offset);
                        // All values of the record are written back to back in the record's value
                        // type, with no per-value separator.
                        for (int i = 0; i < item.Values.Length(); i++) {
                            ValueToData(item.ValueType, item.Values[i], ref data, ref offset);
                        }
                        // Back-fills the placeholder with the payload length. offsetCountBytes is
                        // passed by ref, so the write lands on the reserved byte while offset
                        // stays at the end. For example, a placeholder at 20 and 8 value bytes
                        // leave offset at 29, and 29 - 20 - 1 = 8.
                        ValueUtils.ByteToData((byte) (offset - offsetCountBytes - 1), ref data, ref offsetCountBytes);
                    }
                }
            }
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Request layout: a one-byte count followed by that many value type bytes. A count of 0
        /// yields an empty array, and valueTypes stays null if any read fails.
        /// </summary>
        public bool DecodeReadInstantaneous(byte[] command, out CommandHeaderToMeter header, out ValueType[] valueTypes) {
            valueTypes = null;
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.ReadInstants)
                return false;
            byte count;
            if (!ValueUtils.DataToByte(command, ref offset, out count))
                return false;
            List<ValueType> list = new List<ValueType>();
            for (int i = 0; i < count; i++) {
                byte value;
                if (!ValueUtils.DataToByte(command, ref offset, out value))
                    return false;
                // The byte is cast straight to ValueType; this method does not check that the
                // value is a defined member.
                list.Add((ValueType)value);
            }
            valueTypes = list.ToArray();
            return true;
        }

        /// <summary>
        /// Reply layout: one-byte count, then each value encoded by InstantValueToData.
        /// </summary>
        public byte[] CommandReadInstantaneous(DateTime meterTime, InstantaneousValue[] values) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.Instants,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);

            ValueUtils.ByteToData((byte)values.Length, ref data, ref offset);
            foreach (InstantaneousValue value in values) {
                InstantValueToData(value, ref data, ref offset);
            }
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Same layout as the archive request, except that the last byte is a journal type instead
        /// of an archive number. journalType is JournalType.None until that byte is read.
        /// </summary>
        public bool DecodeReadEvents(byte[] command, out CommandHeaderToMeter header, out DateTime startTime,
            out DateTime endTime, out byte maxEvents, out JournalType journalType) {
            startTime = new DateTime();
            endTime = new DateTime();
            maxEvents = 0;
            journalType = JournalType.None;
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.ReadEvents)
                return false;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out startTime))
                return false;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out endTime))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out maxEvents))
                return false;
            byte journalTypeValue;
            if (!ValueUtils.DataToByte(command, ref offset, out journalTypeValue))
                return false;
            journalType = (JournalType) journalTypeValue;
            return true;
        }

        /// <summary>
        /// Reply layout: event cause byte, last transfer time, one-byte event count, then each
        /// event encoded by ProtocolEvents.
        /// </summary>
        public byte[] CommandReadEvents(DateTime meterTime, EventsParams eventsParams) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.Events,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            ValueUtils.ByteToData((byte) eventsParams.EventCause, ref data, ref offset);
            ProtocolHelper.DateTimeToData(eventsParams.LastTransferTime, ref data, ref offset, FirstHigh);
            ValueUtils.ByteToData((byte) eventsParams.Events.Length, ref data, ref offset);
            foreach (EventParams item in eventsParams.Events) {
                ProtocolEvents.EventsParamsToData(item, ref data, ref offset, FirstHigh);
            }
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Request layout: a one-byte count followed by that many ConfigType bytes. configTypes
        /// stays null if any read fails.
        /// </summary>
        public bool DecodeReadConfiguration(byte[] command, out CommandHeaderToMeter header, out ConfigType[] configTypes) {
            configTypes = null;
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.ReadConfigs)
                return false;
            byte count;
            if (!ValueUtils.DataToByte(command, ref offset, out count))
                return false;
            List<ConfigType> list = new List<ConfigType>();
            for (int i = 0; i < count; i++) {
                byte value;
                if (!ValueUtils.DataToByte(command, ref offset, out value))
                    return false;
                list.Add((ConfigType)value);
            }
            configTypes = list.ToArray();
            return true;
        }

        /// <summary>
        /// Reply layout: one-byte count, then each configuration block as ProtocolConfiguration
        /// encodes it.
        /// </summary>
        public byte[] CommandReadConfiguration(DateTime meterTime, ConfigParams[] configParams) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.Configs,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            ValueUtils.ByteToData((byte)configParams.Length, ref data, ref offset);
            foreach (ConfigParams item in configParams) {
                ProtocolConfiguration.ConfigParamsToData(item, ref data, ref offset, false);
            }
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// The ReadLcdParams request carries nothing after the command code.
        /// </summary>
        public bool DecodeReadLcdParams(byte[] command, out CommandHeaderToMeter header) {
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.ReadLcdParams)
                return false;
            return true;
        }

        /// <summary>
        /// The ReadTariffSchedule request carries nothing after the command code; the matching
        /// reply is built by CommandReadTariffSchedule.
        /// </summary>
        public bool DecodeReadTariffSchedule(byte[] command, out CommandHeaderToMeter header) {
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.ReadTariffSchedule)
                return false;
            return true;
        }

        /// <summary>
        /// The payload after the header is whatever ProtocolSchedule.ScheduleParamsToData writes
        /// for the schedule; no FirstHigh flag is passed to it.
        /// </summary>
        public byte[] CommandReadTariffSchedule(DateTime meterTime, ScheduleParams<byte> scheduleParams) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.TariffSchedule,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            ProtocolSchedule.ScheduleParamsToData(scheduleParams, ref data, ref offset);
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Request layout: password CRC, one-byte count, then that many configuration blocks read
        /// by ProtocolConfiguration.
        /// </summary>
        public bool DecodeWriteConfiguration(byte[] command, out CommandHeaderToMeter header,
            out ushort writePasswordCrc, out ConfigParams[] configParams) {
            writePasswordCrc = 0;
            configParams = null;
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.WriteConfigs)
                return false;
            // In every write-type request here, a 16-bit password CRC follows the command code.
            // This decoder only extracts it and does not compare it with anything.
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writePasswordCrc))
                return false;
            byte count;
            if (!ValueUtils.DataToByte(command, ref offset, out count))
                return false;
            List<ConfigParams> list = new List<ConfigParams>();
            // Each block is read from where the previous one ended, so one malformed block makes
            // the whole request fail and leaves configParams null.
            for (int i = 0; i < count; i++) {
                ConfigParams value;
                if (!ProtocolConfiguration.DataToConfigParams(command, ref offset, FirstHigh, out value))
                    return false;
                list.Add(value);
            }
            configParams = list.ToArray();
            return true;
        }

        /// <summary>
        /// The reply lists the configuration types as a one-byte count followed by one byte per
        /// type.
        /// </summary>
        public byte[] CommandWriteConfiguration(DateTime meterTime, ConfigType[] configTypes) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.ResultWriteConfigs,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            ValueUtils.ByteToData((byte)configTypes.Length, ref data, ref offset);
            foreach (ConfigType configType in configTypes) {
                ValueUtils.ByteToData((byte)configType, ref data, ref offset);
            }
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Request layout: password CRC, MaxShiftTime (32 bits), MinShiftTime (16 bits),
        /// MaxChannelDelay (16 bits). The out arguments read directly into the fields of
        /// timeParams.
        /// </summary>
        public bool DecodeWriteTimeStart(byte[] command, out CommandHeaderToMeter header,
            out ushort writePasswordCrc, out WriteTimeParams timeParams) {
            writePasswordCrc = 0;
            timeParams = new WriteTimeParams();
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.WriteTimeStart)
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writePasswordCrc))
                return false;
            if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out timeParams.MaxShiftTime))
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out timeParams.MinShiftTime))
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out timeParams.MaxChannelDelay))
                return false;
            return true;
        }

        /// <summary>
        /// Echoes the three limits in the same widths and order as the request, without the
        /// password CRC.
        /// </summary>
        public byte[] CommandWriteTimeStart(DateTime meterTime, WriteTimeParams timeParams) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.ResultWriteTimeStart,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            ValueUtils.UInt32ToData(timeParams.MaxShiftTime, ref data, ref offset, FirstHigh);
            ValueUtils.UInt16ToData(timeParams.MinShiftTime, ref data, ref offset, FirstHigh);
            ValueUtils.UInt16ToData(timeParams.MaxChannelDelay, ref data, ref offset, FirstHigh);
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Request layout: password CRC followed by the time to set.
        /// </summary>
        public bool DecodeWriteTimeEnd(byte[] command, out CommandHeaderToMeter header,
            out ushort writePasswordCrc, out DateTime dateTime) {
            writePasswordCrc = 0;
            dateTime = new DateTime();
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.WriteTimeEnd)
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writePasswordCrc))
                return false;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out dateTime))
                return false;
            return true;
        }

        /// <summary>
        /// Reply layout: write time, one-byte result, ShiftTime as a signed 64-bit value, then a
        /// 16-bit channel delay.
        /// </summary>
        public byte[] CommandWriteTimeEnd(DateTime meterTime, WriteTimeResultParams resultParams) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.ResultWriteTimeEnd,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            ProtocolHelper.DateTimeToData(resultParams.WriteTime, ref data, ref offset, FirstHigh);
            ValueUtils.ByteToData((byte)resultParams.WriteResult, ref data, ref offset);
            ValueUtils.Int64ToData(resultParams.ShiftTime, ref data, ref offset, FirstHigh);
            ValueUtils.UInt16ToData(resultParams.ChannelDelay, ref data, ref offset, FirstHigh);
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Request layout: password CRC, load state byte, relay number byte.
        /// </summary>
        public bool DecodeWriteLoadState(byte[] command, out CommandHeaderToMeter header,
            out ushort writePasswordCrc, out LoadStateParams loadState) {
            writePasswordCrc = 0;
            loadState = new LoadStateParams();
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.WriteLoadState)
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writePasswordCrc))
                return false;
            byte value;
            if (!ValueUtils.DataToByte(command, ref offset, out value))
                return false;
            // The load state byte is cast to LoadState without a range check before the relay
            // number is read.
            loadState.LoadState = (LoadState)value;
            if (!ValueUtils.DataToByte(command, ref offset, out loadState.RelayNumber))
                return false;
            return true;
        }

        /// <summary>
        /// Echoes the load state and relay number, one byte each.
        /// </summary>
        public byte[] CommandWriteLoadState(DateTime meterTime, LoadStateParams loadStateParams) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.ResultWriteLoadState,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            ValueUtils.ByteToData((byte)loadStateParams.LoadState, ref data, ref offset);
            ValueUtils.ByteToData(loadStateParams.RelayNumber, ref data, ref offset);
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Request layout: password CRC, start time, then the schedule as read by
        /// ProtocolSchedule.DataToScheduleParams.
        /// </summary>
        public bool DecodeWriteTariffSchedule(byte[] command, out CommandHeaderToMeter header,
            out ushort writePasswordCrc, out DateTime startTime,
            out ScheduleParams<byte> tariffSchedule) {
            writePasswordCrc = 0;
            startTime = new DateTime();
            tariffSchedule = new ScheduleParams<byte>();
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.WriteTariffSchedule)
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writePasswordCrc))
                return false;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out startTime))
                return false;
            if (!ProtocolSchedule.DataToScheduleParams(command, ref offset, out tariffSchedule))
                return false;
            return true;
        }

        /// <summary>
        /// The reply does not repeat the schedule. It sends the start time, four one-byte counts
        /// (seasons, weeks, days, special days) and a 16-bit schedule CRC.
        /// </summary>
        public byte[] CommandWriteTariffSchedule(DateTime meterTime, DateTime startTime,
            WriteScheduleParams writeSchedule) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.ResultWriteTariffSchedule,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            ProtocolHelper.DateTimeToData(startTime, ref data, ref offset, FirstHigh);
            ValueUtils.ByteToData(writeSchedule.CountSeasons, ref data, ref offset);
            ValueUtils.ByteToData(writeSchedule.CountWeeks, ref data, ref offset);
            ValueUtils.ByteToData(writeSchedule.CountDays, ref data, ref offset);
            ValueUtils.ByteToData(writeSchedule.CountSpecialDays, ref data, ref offset);
            ValueUtils.UInt16ToData(writeSchedule.ScheduleCrc, ref data, ref offset, FirstHigh);
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Same layout as the tariff schedule request; only the schedule element type differs
        /// (PushState instead of byte).
        /// </summary>
        public bool DecodeWritePushSchedule(byte[] command, out CommandHeaderToMeter header,
            out ushort writePasswordCrc, out DateTime startTime,
            out ScheduleParams<PushState> pushSchedule) {
            writePasswordCrc = 0;
            startTime = new DateTime();
            pushSchedule = new ScheduleParams<PushState>();
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.WritePushSchedule)
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writePasswordCrc))
                return false;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out startTime))
                return false;
            if (!ProtocolSchedule.DataToScheduleParams(command, ref offset, out pushSchedule))
                return false;
            return true;
        }

        /// <summary>
        /// Request layout: password CRC, one-byte count, then that many values read by
        /// DataToInstantValue. instantValues stays null if any read fails.
        /// </summary>
        public bool DecodeWriteInstants(byte[] command, out CommandHeaderToMeter header,
            out ushort writePasswordCrc, out InstantaneousValue[] instantValues) {
            writePasswordCrc = 0;
            instantValues = null;
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.WriteInstants)
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writePasswordCrc))
                return false;
            byte count;
            if (!ValueUtils.DataToByte(command, ref offset, out count))
                return false;
            List<InstantaneousValue> list = new List<InstantaneousValue>();
            for (int i = 0; i < count; i++) {
                InstantaneousValue value;
                if (!DataToInstantValue(command, ref offset, out value))
                    return false;
                list.Add(value);
            }
            instantValues = list.ToArray();
            return true;
        }

        /// <summary>
        /// The reply lists the value types as a one-byte count followed by one byte per type.
        /// </summary>
        public byte[] CommandWriteInstants(DateTime meterTime, ValueType[] valueTypes) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = meterTime,
                Command = CommandFromMeter.ResultWriteInstants,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            ValueUtils.ByteToData((byte)valueTypes.Length, ref data, ref offset);
            foreach (ValueType valueType in valueTypes) {
                ValueUtils.ByteToData((byte)valueType, ref data, ref offset);
            }
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Request layout: password CRC, one-byte count, then a pair of bytes per entry: value
        /// type, then tariff number.
        /// </summary>
        public bool DecodeWriteLcdParams(byte[] command, out CommandHeaderToMeter header,
            out ushort writePasswordCrc, out LcdValueParams[] lcdValues) {
            writePasswordCrc = 0;
            lcdValues = null;
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.WriteLcdParams)
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writePasswordCrc))
                return false;
            byte count;
            if (!ValueUtils.DataToByte(command, ref offset, out count))
                return false;
            List<LcdValueParams> list = new List<LcdValueParams>();
            for (int i = 0; i < count; i++) {
                LcdValueParams value = new LcdValueParams();
                byte valueType;
                if (!ValueUtils.DataToByte(command, ref offset, out valueType))
                    return false;
                value.ValueType = (ValueType)valueType;
                if (!ValueUtils.DataToByte(command, ref offset, out value.TariffNumber))
                    return false;
                list.Add(value);
            }
            lcdValues = list.ToArray();
            return true;
        }

        /// <summary>
        /// The layout matches WriteTimeStart up to MinShiftTime; after that comes the time to
        /// write, where WriteTimeStart has MaxChannelDelay.
        /// </summary>
        public bool DecodeWriteTimeBroadcast(byte[] command, out CommandHeaderToMeter header,
            out ushort writePasswordCrc, out WriteTimeBroadcastParams timeParams) {
            writePasswordCrc = 0;
            timeParams = new WriteTimeBroadcastParams();
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.WriteTimeBroadcast)
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writePasswordCrc))
                return false;
            if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out timeParams.MaxShiftTime))
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out timeParams.MinShiftTime))
                return false;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out timeParams.WriteTime))
                return false;
            return true;
        }

        /// <summary>
        /// Request layout: password CRC, destination byte, one-byte command count, then per command
        /// a length byte, that many raw bytes and a timeout period.
        /// </summary>
        public bool DecodeTransparentData(byte[] command, out CommandHeaderToMeter header,
            out ushort writePasswordCrc, out TransparentDestination destination,
            out TransparentCommand[] commands) {
            writePasswordCrc = 0;
            destination = TransparentDestination.None;
            commands = null;
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.SendTransparentData)
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writePasswordCrc))
                return false;
            byte destinationValue;
            if (!ValueUtils.DataToByte(command, ref offset, out destinationValue))
                return false;
            destination = (TransparentDestination)destinationValue;
            byte count;
            if (!ValueUtils.DataToByte(command, ref offset, out count))
                return false;
            List<TransparentCommand> list = new List<TransparentCommand>();
            for (int i = 0; i < count; i++) {
                TransparentCommand value = new TransparentCommand();
                byte countData;
                if (!ValueUtils.DataToByte(command, ref offset, out countData))
                    return false;
                // countData gives the number of raw bytes copied into value.Command; a count of 0
                // copies nothing, and the timeout read still follows.
                if (!ValueUtils.DataToArray(command, ref offset, ref value.Command, 0, countData))
                    return false;
                if (!ProtocolHelper.DataToPeriod(command, ref offset, FirstHigh, out value.Timeout))
                    return false;
                list.Add(value);
            }
            commands = list.ToArray();
            return true;
        }

        /// <summary>
        /// Unlike the other encoders, this one takes no meter time and stamps the header with
        /// DateTime.Now, the local clock of the running process.
        /// </summary>
        public byte[] CommandTransparentData(TransparentAnswer[] answers) {
            int offset = 0;
            byte[] data = new byte[100];
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = DateTime.Now,
                Command = CommandFromMeter.TransparentData,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);

            ValueUtils.ByteToData((byte)answers.Length, ref data, ref offset);
            for (int i = 0; i < answers.Length; i++) {
                // Each answer is prefixed with its length as one byte. The cast keeps only the low
                // 8 bits, while ArrayToData is still given the full length.
                ValueUtils.ByteToData((byte)answers[i].Answer.Length, ref data, ref offset);
                ValueUtils.ArrayToData(answers[i].Answer, 0, ref data, ref offset, answers[i].Answer.Length);
            }
            return ValueUtils.GetData(data, 0, offset);
        }

        /// <summary>
        /// Request layout: password CRC, address length byte, address text, TCP port (16 bits), try
        /// count (1 byte), connection time and idle timeout (16 bits each), serial port number (1
        /// byte).
        /// </summary>
        public bool DecodeSetTcpConnect(byte[] command, out CommandHeaderToMeter header,
            out ushort writePasswordCrc, out ConnectParams connectParams) {
            writePasswordCrc = 0;
            connectParams = new ConnectParams();
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.SetTcpConnect)
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writePasswordCrc))
                return false;
            byte countAddressBytes;
            if (!ValueUtils.DataToByte(command, ref offset, out countAddressBytes))
                return false;
            // The address is exactly countAddressBytes bytes decoded with
            // ProtocolHelper.TextEncoding; there is no terminator.
            if (!ValueUtils.DataToString(command, ref offset, countAddressBytes, ProtocolHelper.TextEncoding,
                out connectParams.Address))
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out connectParams.TcpPort))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out connectParams.CountTryConnect))
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out connectParams.ConnectionTime))
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out connectParams.IdleTimeout))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out connectParams.SerialPortNumber))
                return false;
            return true;
        }

        /// <summary>
        /// Request layout: only a 16-bit reboot password CRC after the command code.
        /// </summary>
        public bool DecodeReboot(byte[] command, out CommandHeaderToMeter header,
            out ushort rebootPasswordCrc) {
            rebootPasswordCrc = 0;
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.Reboot)
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out rebootPasswordCrc))
                return false;
            return true;
        }

        /// <summary>
        /// Request layout: password CRC, a flag byte, a one-byte request type, then fields that
        /// depend on that type.
        /// </summary>
        public bool DecodeWriteFirmware(byte[] command, out CommandHeaderToMeter header,
            out ushort writePasswordCrc, out FirmwareDataParams dataParams) {
            writePasswordCrc = 0;
            dataParams = new FirmwareDataParams();
            int offset = 0;
            if (!DataToCommandHeaderToMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandToMeter.WriteFirmware)
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writePasswordCrc))
                return false;
            byte header1;
            if (!ValueUtils.DataToByte(command, ref offset, out header1))
                return false;
            // Bits 0-1 of the flag byte give DFUVersion and bit 2 gives AnswerRequired. For
            // example, 0x06 gives DFUVersion 2 and AnswerRequired true; any higher bits are
            // ignored.
            dataParams.DFUVersion = (byte) (header1 & 0x03);
            dataParams.AnswerRequired = (header1 & 0x04) > 0;
            if (!ValueUtils.DataToEnum(command, ref offset, 1, out dataParams.RequestType))
                return false;
            switch (dataParams.RequestType) {
                case FirmwareRequestType.FU_INIT_REQ:
                {
                    if (!ValueUtils.DataToEnum(command, ref offset, 1, out dataParams.FU_INIT_REQ.PageSize))
                        return false;
                    if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out dataParams.FU_INIT_REQ.FileSize))
                        return false;
                    if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out dataParams.FU_INIT_REQ.FileCRC))
                        return false;
                    if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out dataParams.FU_INIT_REQ.Reserve))
                        return false;
                    break;
                }
                case FirmwareRequestType.FU_EXEC_REQ:
                {
                    if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out dataParams.FU_EXEC_REQ.RestartTimer))
                        return false;
                    if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out dataParams.FU_EXEC_REQ.SafetyTimer))
                        return false;
                    break;
                }
                // State and kill requests end after the request type.
                case FirmwareRequestType.FU_STATE_REQ:
                case FirmwareRequestType.FU_KILL_REQ:
                    break;
                case FirmwareRequestType.FU_DATA:
                {
                    if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out dataParams.FU_DATA.PageIndex))
                        return false;
                    // The page data is everything left in the command. After 1 code + 2 CRC + 1
                    // flag + 1 type + 4 page index bytes, offset is 9, so a 60-byte command yields
                    // 51 data bytes.
                    if (!ValueUtils.DataToArray(command, ref offset, ref dataParams.FU_DATA.PageData, 0, command.Length - offset))
                        return false;
                    break;
                }
                case FirmwareRequestType.FU_MISS_REQ:
                {
                    if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out dataParams.FU_MISS_REQ.PageIndex))
                        return false;
                    break;
                }
                case FirmwareRequestType.FU_INFO_REQ:
                {
                    // As with page data, the parameter ids take every remaining byte, one id per
                    // byte.
                    if (!ValueUtils.DataToArray(command, ref offset, ref dataParams.FU_INFO_REQ.InfoParamsIds, 0, command.Length - offset))
                        return false;
                    break;
                }
                default:
                    // An unlisted request type throws ArgumentOutOfRangeException instead of
                    // returning false, so callers see an exception for this case.
                    throw new ArgumentOutOfRangeException(nameof(dataParams.RequestType));
            }
            return true;
        }

        /// <summary>
        /// Reply layout: header, DFUVersion byte, request type byte, then fields that depend on the
        /// response type.
        /// </summary>
        public byte[] CommandWriteFirmware(FirmwareReceiveParams receiveParams) {
            int offset = 0;
            byte[] data = new byte[100];
            // The header time is default(DateTime) here, not a meter time.
            CommandHeaderFromMeter header = new CommandHeaderFromMeter
            {
                DateTime = default(DateTime),
                Command = CommandFromMeter.ResultWriteFirmware,
                ErrorCode = ErrorCode.NoError
            };
            CommandHeaderFromMeterToData(header, ref data, ref offset);
            // DFUVersion is written as a whole byte; it is not packed with flag bits as in the
            // request.
            ValueUtils.ByteToData(receiveParams.DFUVersion, ref data, ref offset);
            ValueUtils.ByteToData((byte)receiveParams.RequestType, ref data, ref offset);

            // Only the four response types below add fields; any other type ends the body after
            // the type byte.
            switch (receiveParams.RequestType) {
                case FirmwareRequestType.FU_STATE_RSP:
                {
                    ValueUtils.ByteToData((byte)receiveParams.FU_STATE_RSP.Status, ref data, ref offset);
                    ValueUtils.UInt32ToData(receiveParams.FU_STATE_RSP.FileCRC, ref data, ref offset, FirstHigh);

                    // Received pages count is sent only while receiving, and uStatus plus the
                    // error code only in the exception state, so the reply length depends on
                    // Status.
                    if (receiveParams.FU_STATE_RSP.Status == FirmwareReceiveParams.FU_STATE_RSP_Params.DFUStatus.RECEIVING){
                        ValueUtils.UInt32ToData(receiveParams.FU_STATE_RSP.ReceivedPagesCount, ref data, ref offset, FirstHigh);
                    }
                    if (receiveParams.FU_STATE_RSP.Status == FirmwareReceiveParams.FU_STATE_RSP_Params.DFUStatus.EXCEPTION) {
                        ValueUtils.UInt32ToData(receiveParams.FU_STATE_RSP.uStatus, ref data, ref offset, FirstHigh);
                        ValueUtils.ByteToData((byte) receiveParams.FU_STATE_RSP.ErrorCode, ref data, ref offset);
                    }
                    break;
                }
                case FirmwareRequestType.FU_MISS_BITMAP:
                {
                    ValueUtils.UInt32ToData(receiveParams.FU_MISS_BITMAP.ReceivedPagesCount, ref data, ref offset, FirstHigh);
                    ValueUtils.UInt32ToData(receiveParams.FU_MISS_BITMAP.PageIndex, ref data, ref offset, FirstHigh);
                    ValueUtils.ArrayToData(receiveParams.FU_MISS_BITMAP.BitMask, 0, ref data, ref offset, receiveParams.FU_MISS_BITMAP.BitMask.Length);
                    break;
                }
                case FirmwareRequestType.FU_MISS_LIST:
                {
                    ValueUtils.UInt32ToData(receiveParams.FU_MISS_LIST.ReceivedPagesCount, ref data, ref offset, FirstHigh);
                    // Page numbers are written as 32-bit values with no count in front; the list
                    // simply runs to the end of the body.
                    foreach (var pagesNumber in receiveParams.FU_MISS_LIST.PagesNumbers){
                        ValueUtils.UInt32ToData(pagesNumber, ref data, ref offset, FirstHigh);
                    }
                    break;
                }
                case FirmwareRequestType.FU_INFO_RSP:
                {
                    // Each answer is written as parameter id, one-byte data length and data, with
                    // no count of answers in front.
                    foreach (var item in receiveParams.FU_INFO_RSP.Answer){
                        ValueUtils.ByteToData((byte) item.ParameterId, ref data, ref offset);
                        ValueUtils.ByteToData((byte) item.Data.Length, ref data, ref offset);
                        ValueUtils.ArrayToData(item.Data, 0, ref data, ref offset, item.Data.Length);
                    }
                    break;
                }
            }
            return ValueUtils.GetData(data, 0, offset);
        }

        #region Utils

        /// <summary>
        /// Кодирование параметра паспорта счетчика.
        /// </summary>
        /// <param name="passportParam">Параметр паспорта.</param>
        /// <param name="data">В параметр записываются данные.</param>
        /// <param name="offset">В параметр записывается смещение в массиве, по которому записана информация.</param>
        private void PassportParamToData(PassportParam passportParam, ref byte[] data, ref int offset) {
            // Writes the type byte and reserves a length byte that is back-filled at the end, so
            // readers can skip parameters whose type they do not handle.
            ValueUtils.ByteToData((byte) passportParam.ParamType, ref data, ref offset);
            int offsetCountData = offset;
            ValueUtils.ByteToData(0, ref data, ref offset);
            // The as casts yield null when the object is not the subclass that its ParamType
            // expects. In that case, or for an unlisted ParamType, no value bytes are written and
            // the length stays 0.
            PassportDoubleParam passportDoubleParam = passportParam as PassportDoubleParam;
            PassportBooleanParam passportBooleanParam = passportParam as PassportBooleanParam;
            PassportStringParam passportStringParam = passportParam as PassportStringParam;
            switch (passportParam.ParamType) {
                case PassportParamType.CurrentRatio:
                case PassportParamType.VoltageRatio:
                    if (passportDoubleParam != null) {
                        // The double is cast to ushort, so any fractional part is dropped.
                        ValueUtils.UInt16ToData((ushort) passportDoubleParam.Value, ref data, ref offset,
                            FirstHigh);
                    }
                    break;
                case PassportParamType.VoltageNominal:
                case PassportParamType.VoltageMatched:
                    if (passportDoubleParam != null) {
                        UInt16M10ToDate(passportDoubleParam.Value, ref data, ref offset);
                    }
                    break;
                case PassportParamType.CurrentNominal:
                case PassportParamType.CurrentMaximum:
                    if (passportDoubleParam != null) {
                        UInt16M100ToData(passportDoubleParam.Value, ref data, ref offset);
                    }
                    break;
                case PassportParamType.ActiveEnergyPulseConst:
                case PassportParamType.ReactiveEnergyPulseConst:
                    if (passportDoubleParam != null) {
                        UInt32M1000ToData(passportDoubleParam.Value, ref data, ref offset);
                    }
                    break;
                case PassportParamType.FrequencyNominal:
                    if (passportDoubleParam != null) {
                        // The nominal frequency is cast to a single byte, so its fractional part
                        // is dropped as well.
                        ValueUtils.ByteToData((byte) passportDoubleParam.Value, ref data, ref offset);
                    }
                    break;
                case PassportParamType.MeterModel:
                case PassportParamType.VersionModification:
                    if (passportStringParam != null) {
                        // The string gets no length prefix of its own; the surrounding length byte
                        // tells how many bytes it took.
                        ValueUtils.StringToData(passportStringParam.Value, ref data, ref offset,
                            ProtocolHelper.TextEncoding);
                    }
                    break;
                case PassportParamType.RelayLoadExist:
                    if (passportBooleanParam != null) {
                        ValueUtils.BoolToData(passportBooleanParam.Value, ref data, ref offset);
                    }
                    break;
            }
            // Same back-fill as in the archive encoder. For example, a type byte at 40, length
            // byte at 41 and 2 value bytes leave offset at 44, and 44 - 41 - 1 = 2.
            ValueUtils.ByteToData((byte)(offset - offsetCountData - 1), ref data, ref offsetCountData);
        }

        /// <summary>
        /// A command header sent to the meter is just the command code, read as a one-byte enum.
        /// </summary>
        private bool DataToCommandHeaderToMeter(byte[] data, ref int offset, out CommandHeaderToMeter header) {
            header = new CommandHeaderToMeter();
            if (!ValueUtils.DataToEnum<CommandToMeter>(data, ref offset, 1, out header.Command))
                return false;
            return true;
        }

        /// <summary>
        /// A header sent from the meter is its date-time followed by the command code and the error
        /// code, one byte each.
        /// </summary>
        private void CommandHeaderFromMeterToData(CommandHeaderFromMeter header, ref byte[] data, ref int offset) {
            ProtocolHelper.DateTimeToData(header.DateTime, ref data, ref offset, FirstHigh);
            ValueUtils.ByteToData((byte)header.Command, ref data, ref offset);
            ValueUtils.ByteToData((byte)header.ErrorCode, ref data, ref offset);
        }

        #endregion
    }
}
