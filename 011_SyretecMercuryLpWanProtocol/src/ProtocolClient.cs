/*
 * Builds the byte payloads a client sends to a meter and parses the meter's replies back into
 * typed parameter objects. Each outgoing builder writes a one-byte command code into a 100-byte
 * working buffer, adds a password for write operations, appends the fields, and returns the first
 * offset bytes. Each decoder first reads the common reply header, which is a timestamp, a command
 * byte and an error byte. It returns false when the data cannot be read or the reply is for
 * another command. When the meter reports an error it returns true and leaves the payload outputs
 * at their defaults. CreatePackages and DecodeCommand wrap these payloads in LPWAN packages and
 * take them out again.
 */
namespace Syretec.Mercury.LpWan.Protocol
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Syretec.Types;

    /// <summary>
    /// Client side of the protocol. It fixes the direction flag of the ProtocolBase package
    /// routines to true, and it pairs each Command* builder with a Decode* parser whose expected
    /// reply code differs from the request code.
    /// </summary>
    public class ProtocolClient : ProtocolBase
    {
        #region Encode/Decode Package

        /// <summary>
        /// Создать пакеты LPWAN для отправки команды
        /// </summary>
        public List<byte[]> CreatePackages(CommandParams commandParams, byte[] command)
        {
            // Always passes true as the first argument of the base overload, and DecodeCommand
            // passes the same value, so packages built here and packages decoded here use one
            // setting.
            return CreatePackages(true, commandParams, command);
        }

        /// <summary>
        /// Получить команду из полученных пакетов и параметры пакетов
        /// </summary>
        public bool DecodeCommand(List<PackageParams> packages, string passwordDecrypt, out PackageParams firstPackage, out byte[] command)
        {
            // The base overload receives the same true flag as CreatePackages. firstPackage
            // carries the parameters of the first package, and command carries the payload that
            // the Decode* methods below parse.
            return DecodeCommand(true, packages, passwordDecrypt, out firstPackage, out command);
        }
        #endregion

        #region Encode/Decode Command
        #region DecodeHeader

        /// <summary>
        /// Reads only the common reply header, so a caller can look at header.Command and
        /// header.ErrorCode before choosing which Decode* method to run on the same bytes. It
        /// returns false when the timestamp or either enum byte cannot be read.
        /// </summary>
        public bool DecodeHeader(byte[] command, out CommandHeaderFromMeter header)
        {
            // The out parameter must be assigned before the early return, and
            // DataToCommandHeaderFromMeter replaces this value in every case.
            header = new CommandHeaderFromMeter();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            return true;
        }
        #endregion
        #region Common

        /// <summary>
        /// Serializes a caller-supplied header with no payload. Because the outgoing header holds
        /// only the command byte, the result is the single command code byte.
        /// </summary>
        public byte[] CommandError(CommandHeaderToMeter header)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }
        #endregion

        #region CommandReadMeterState

        /// <summary>
        /// The request carries no payload, only the ReadMeterState command code. The reply is
        /// parsed by DecodeMeterState.
        /// </summary>
        public byte[] CommandReadMeterState()
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.ReadMeterState };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// Reply layout after the header: a 2-byte state enum, a 1-byte current tariff, the last
        /// configuration time, a 1-byte time-sync type, and the last sync time. The fields are read
        /// strictly in this order, because each read advances the shared offset.
        /// </summary>
        public bool DecodeMeterState(byte[] command, out CommandHeaderFromMeter header, out MeterStateParams meterState)
        {
            meterState = new MeterStateParams();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            // A reply that parses but carries another command code is rejected with false, so a
            // caller cannot mistake one response type for another.
            if (header.Command != CommandFromMeter.MeterState)
                return false;
            // On a meter-side error there is no payload to parse. The method reports success so
            // the caller can read header.ErrorCode, and meterState keeps its freshly constructed
            // defaults.
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            // The state enum is the one field here that is read two bytes wide. Every other enum
            // in this file is read from a single byte.
            if (!ValueUtils.DataToEnum(command, ref offset, 2, FirstHigh, out meterState.State))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out meterState.CurrentTariff))
                return false;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out meterState.LastConfig))
                return false;
            if (!ValueUtils.DataToEnum(command, ref offset, 1, out meterState.TimeSyncType))
                return false;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out meterState.LastSyncTime))
                return false;
            return true;
        }
        #endregion
        #region CommandReadMeterPassport

        /// <summary>
        /// The request carries no payload. DecodeMeterPassport parses the reply.
        /// </summary>
        public byte[] CommandReadMeterPassport()
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.ReadMeterPassport };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The passport reply is two version blocks and a creation time, then four count-prefixed
        /// lists: archive descriptors, readable instant value types, writable instant value types,
        /// and typed passport parameters. Each count is one byte, so each list holds between 0 and
        /// 255 entries. A count of 0 yields an empty array, not null. Any short read inside a list
        /// aborts with false, and the arrays filled so far stay partly populated.
        /// </summary>
        public bool DecodeMeterPassport(byte[] command, out CommandHeaderFromMeter header, out MeterPassport passport)
        {
            passport = new MeterPassport();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.MeterPassport)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!DataToVersion(command, ref offset, out passport.MetrologyVersion))
                return false;
            if (!DataToVersion(command, ref offset, out passport.CommunicateVersion))
                return false;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out passport.CreatedDate))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out byte archivesCount))
                return false;
            passport.Archives = new ArchiveParams[archivesCount];
            for (int i = 0; i < archivesCount; i++)
                if (!ProtocolHelper.DataToArchiveParams(command, ref offset, FirstHigh, out passport.Archives[i]))
                    return false;
            if (!ValueUtils.DataToByte(command, ref offset, out byte instantValuesCount))
                return false;
            passport.InstantValues = new ValueType[instantValuesCount];
            for (int i = 0; i < instantValuesCount; i++)
                if (!ValueUtils.DataToEnum(command, ref offset, 1, out passport.InstantValues[i]))
                    return false;
            // The byte variable declared for the readable list is reused here to hold the count of
            // writable instants. The readable array was already allocated, so overwriting the
            // variable does not affect it.
            if (!ValueUtils.DataToByte(command, ref offset, out instantValuesCount))
                return false;
            passport.WritableInstants = new ValueType[instantValuesCount];
            for (int i = 0; i < instantValuesCount; i++)
                if (!ValueUtils.DataToEnum(command, ref offset, 1, out passport.WritableInstants[i]))
                    return false;
            if (!ValueUtils.DataToByte(command, ref offset, out byte passportParamsCount))
                return false;
            // Each passport parameter is a type byte, a length byte and raw data.
            // DataToPassportParam then turns it into a typed subclass when the type is one it
            // knows.
            passport.Params = new PassportParam[passportParamsCount];
            for (int i = 0; i < passportParamsCount; i++)
                if (!DataToPassportParam(command, ref offset, out passport.Params[i]))
                    return false;
            return true;
        }
        #endregion
        #region CommandReadArchive

        /// <summary>
        /// Request layout after the command byte: the start time, the end time, a one-byte maximum
        /// number of slices, and a one-byte archive number. Both times use the FirstHigh byte order
        /// that DecodeArchive reads back.
        /// </summary>
        public byte[] CommandReadArchive(DateTime startTime, DateTime endTime, byte maxCount, byte archiveNumber)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.ReadArchive };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            ProtocolHelper.DateTimeToData(startTime, ref answer, ref offset, FirstHigh);
            ProtocolHelper.DateTimeToData(endTime, ref answer, ref offset, FirstHigh);
            ValueUtils.ByteToData(maxCount, ref answer, ref offset);
            ValueUtils.ByteToData(archiveNumber, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The reply packs one archive as a slice count, a start time and a period, followed by one
        /// block per value type. Each block is a type byte, and then for each slice a quality byte,
        /// a byte length, and that many bytes of values. The output is flattened in
        /// value-type-major order: with 2 value types and 3 slices it holds 6 entries, first the 3
        /// slices of type A and then the 3 slices of type B.
        /// </summary>
        public bool DecodeArchive(byte[] command, out CommandHeaderFromMeter header, out byte archiveNumber, out ArchiveValue[] archiveValues)
        {
            archiveNumber = 0;
            // This stays null when the meter reports an error or when the slice count is zero, so
            // callers must handle a null array on a true result.
            archiveValues = null;
            List<ArchiveValue> archiveValuesTotal = new List<ArchiveValue>();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.Archive)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ValueUtils.DataToByte(command, ref offset, out archiveNumber))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out byte countSlices))
                return false;
            // An archive with no slices has no start time or period on the wire. Parsing stops
            // here, and archiveNumber has already been filled.
            if (countSlices == 0)
                return true;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out DateTime startTime))
                return false;
            if (!ProtocolHelper.DataToPeriod(command, ref offset, FirstHigh, out Period period))
                return false;

            if (!ValueUtils.DataToByte(command, ref offset, out byte countTariffs))
                return false;
            for (int j = 0; j < countTariffs; j++)
            {
                if (!ValueUtils.DataToEnum(command, ref offset, 1, out ValueType valueType))
                    return false;
                // The slice clock restarts at startTime for each value type, so every type's
                // slices carry the same series of timestamps.
                DateTime time = startTime;
                for (int i = 0; i < countSlices; i++)
                {
                    if (!ValueUtils.DataToEnum(command, ref offset, 1, out ValueQuality quality))
                        return false;
                    if (!ValueUtils.DataToByte(command, ref offset, out byte mask))
                        return false;
                    // The mask byte is the byte length of this slice's value block, not a count of
                    // values. For a type whose values are 4 bytes wide, a mask of 8 yields two
                    // values and a mask of 0 yields an empty Values array.
                    int end = offset + mask;
                    List<double> valuesParts = new List<double>();
                    while (offset < end)
                    {
                        if (!DataToValue(valueType, command, ref offset, out double valuesPart))
                            return false;
                        // The value that was just read ran past the block boundary that the mask
                        // declared. The whole reply is rejected rather than letting the offset
                        // slip into the next slice.
                        if (offset > end)
                            return false;
                        valuesParts.Add(valuesPart);
                    }
                    ArchiveValue archiveValue = new ArchiveValue
                    {
                        Time = time,
                        ValueType = valueType,
                        Quality = quality,
                        Values = valuesParts.ToArray()
                    };
                    archiveValuesTotal.Add(archiveValue);
                    // Each slice after the first is one period later than the one before it. For
                    // example, a start of 00:00 with a 30-minute period gives 00:00, 00:30 and
                    // 01:00 for three slices, assuming AddPeriod adds one period.
                    time = AddPeriod(time, period);
                }
            }
            archiveValues = archiveValuesTotal.ToArray();
            return true;
        }
        #endregion
        #region CommandReadInstantaneous

        /// <summary>
        /// Writes a one-byte count followed by one code byte per requested value type.
        /// DecodeInstantaneous parses the reply.
        /// </summary>
        public byte[] CommandReadInstantaneous(ValueType[] valueTypes)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.ReadInstants };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            ValueUtils.ByteToData((byte)Utils.Length(valueTypes), ref answer, ref offset);
            for (int i = 0; i < Utils.Length(valueTypes); i++)
                ValueUtils.ByteToData((byte)valueTypes[i], ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// Sends the same ReadInstants command with a count of zero and no type codes, so the two
        /// requests differ only in the list.
        /// </summary>
        public byte[] CommandAllInstantaneous()
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.ReadInstants };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            ValueUtils.ByteToData((byte)0, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The reply holds a one-byte count and then that many instant values, each parsed by
        /// DataToInstantValue with the shared offset. instantValues stays null when the meter
        /// reports an error.
        /// </summary>
        public bool DecodeInstantaneous(byte[] command, out CommandHeaderFromMeter header, out InstantaneousValue[] instantValues)
        {
            instantValues = null;
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.Instants)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ValueUtils.DataToByte(command, ref offset, out byte countTariffs))
                return false;
            instantValues = new InstantaneousValue[countTariffs];
            for (int j = 0; j < countTariffs; j++)
                if (!DataToInstantValue(command, ref offset, out instantValues[j]))
                    return false;
            return true;
        }
        #endregion
        #region CommandReadEvents

        /// <summary>
        /// Request layout after the command byte: the start time, the end time, the maximum event
        /// count, and the journal type as one byte.
        /// </summary>
        public byte[] CommandReadEvents(DateTime startTime, DateTime endTime, byte maxEvents, JournalType journalType)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.ReadEvents };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            ProtocolHelper.DateTimeToData(startTime, ref answer, ref offset, FirstHigh);
            ProtocolHelper.DateTimeToData(endTime, ref answer, ref offset, FirstHigh);
            ValueUtils.ByteToData(maxEvents, ref answer, ref offset);
            ValueUtils.ByteToData((byte)journalType, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The reply carries a cause byte, the time of the last transfer, and a one-byte count of
        /// events. ProtocolEvents decodes each event from the current offset, so one event that
        /// fails makes the whole reply fail.
        /// </summary>
        public bool DecodeEvents(byte[] command, out CommandHeaderFromMeter header, out EventsParams eventsParams)
        {
            eventsParams = new EventsParams();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.Events)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ValueUtils.DataToEnum(command, ref offset, 1, out eventsParams.EventCause))
                return false;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out eventsParams.LastTransferTime))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out byte eventsCount))
                return false;
            eventsParams.Events = new EventParams[eventsCount];
            for (int i = 0; i < eventsCount; i++)
                if (!ProtocolEvents.DataToEventParams(command, ref offset, FirstHigh, out eventsParams.Events[i]))
                    return false;
            return true;
        }
        #endregion
        #region CommandReadConfiguration

        /// <summary>
        /// Writes a one-byte count and then one code byte per requested configuration type.
        /// DecodeConfiguration parses the reply.
        /// </summary>
        public byte[] CommandReadConfiguration(ConfigType[] configTypes)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.ReadConfigs };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            ValueUtils.ByteToData((byte)Utils.Length(configTypes), ref answer, ref offset);
            for (int i = 0; i < Utils.Length(configTypes); i++)
                ValueUtils.ByteToData((byte)configTypes[i], ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// Same command as CommandReadConfiguration, but with a count of zero and an empty type
        /// list.
        /// </summary>
        public byte[] CommandAllConfiguration()
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.ReadConfigs };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            ValueUtils.ByteToData((byte)0, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The reply is a one-byte count followed by that many configuration records.
        /// ProtocolConfiguration decodes each record with the same FirstHigh byte order that
        /// CommandWriteConfiguration uses to encode them.
        /// </summary>
        public bool DecodeConfiguration(byte[] command, out CommandHeaderFromMeter header, out ConfigParams[] configParams)
        {
            configParams = null;
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.Configs)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ValueUtils.DataToByte(command, ref offset, out byte countConfigs))
                return false;
            configParams = new ConfigParams[countConfigs];
            for (int j = 0; j < countConfigs; j++)
                if (!ProtocolConfiguration.DataToConfigParams(command, ref offset, FirstHigh, out configParams[j]))
                    return false;
            return true;
        }
        #endregion
        #region CommandReadLcdParams

        /// <summary>
        /// The request has no payload. DecodeLcdParams parses the reply.
        /// </summary>
        public byte[] CommandReadLcdParams()
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.ReadLcdParams };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The reply holds two LCD value lists back to back, the current display list first and
        /// then the full list. Both use DataToLcdValues, which also decodes the echo in
        /// DecodeWriteLcdParams. The order of the two reads matters, because the second read starts
        /// where the first one stopped.
        /// </summary>
        public bool DecodeLcdParams(byte[] command, out CommandHeaderFromMeter header, out LcdParams lcdParams)
        {
            lcdParams = new LcdParams();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.LcdParams)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!DataToLcdValues(command, ref offset, out lcdParams.CurrentValues))
                return false;
            if (!DataToLcdValues(command, ref offset, out lcdParams.AllValues))
                return false;
            return true;
        }
        #endregion
        #region CommandReadTariffSchedule

        /// <summary>
        /// The request has no payload. DecodeTariffSchedule parses the reply.
        /// </summary>
        public byte[] CommandReadTariffSchedule()
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.ReadTariffSchedule };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// After the header, the reply body is handed entirely to ProtocolSchedule, which reads the
        /// tariff schedule without a byte-order argument. The schedule is written the same way by
        /// CommandWriteTariffSchedule.
        /// </summary>
        public bool DecodeTariffSchedule(byte[] command, out CommandHeaderFromMeter header, out ScheduleParams<byte> tariffSchedule)
        {
            tariffSchedule = new ScheduleParams<byte>();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.TariffSchedule)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ProtocolSchedule.DataToScheduleParams(command, ref offset, out tariffSchedule))
                return false;
            return true;
        }
        #endregion
        #region CommandWriteConfiguration

        /// <summary>
        /// Every write command puts the password right after the command byte, before its own
        /// fields. Here those fields are a one-byte count and then the configuration records,
        /// encoded with ProtocolConfiguration.
        /// </summary>
        public byte[] CommandWriteConfiguration(string writePassword, ConfigParams[] configParams)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.WriteConfigs };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(writePassword, ref answer, ref offset);
            ValueUtils.ByteToData((byte)Utils.Length(configParams), ref answer, ref offset);
            for (int j = 0; j < Utils.Length(configParams); j++)
                ProtocolConfiguration.ConfigParamsToData(configParams[j], ref answer, ref offset, FirstHigh);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The meter replies with a one-byte count and the list of configuration type codes it
        /// reports back for the write. configTypes stays null when the meter reports an error.
        /// </summary>
        public bool DecodeWriteConfiguration(byte[] command, out CommandHeaderFromMeter header, out ConfigType[] configTypes)
        {
            configTypes = null;
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.ResultWriteConfigs)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ValueUtils.DataToByte(command, ref offset, out byte countConfigTypes))
                return false;
            configTypes = new ConfigType[countConfigTypes];
            for (int j = 0; j < countConfigTypes; j++)
                if (!ValueUtils.DataToEnum(command, ref offset, 1, out configTypes[j]))
                    return false;
            return true;
        }
        #endregion
        #region CommandWriteTimeStart

        /// <summary>
        /// Writes MaxShiftTime as an unsigned 32-bit value, then MinShiftTime and MaxChannelDelay
        /// as unsigned 16-bit values, all in FirstHigh byte order. DecodeWriteTimeStart reads the
        /// same three fields back in the same order.
        /// </summary>
        public byte[] CommandWriteTimeStart(string writePassword, WriteTimeParams timeParams)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.WriteTimeStart };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(writePassword, ref answer, ref offset);
            ValueUtils.UInt32ToData(timeParams.MaxShiftTime, ref answer, ref offset, FirstHigh);
            ValueUtils.UInt16ToData(timeParams.MinShiftTime, ref answer, ref offset, FirstHigh);
            ValueUtils.UInt16ToData(timeParams.MaxChannelDelay, ref answer, ref offset, FirstHigh);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The reply echoes the three time-adjustment limits, in the order and widths that
        /// CommandWriteTimeStart used to write them.
        /// </summary>
        public bool DecodeWriteTimeStart(byte[] command, out CommandHeaderFromMeter header, out WriteTimeParams timeParams)
        {
            timeParams = new WriteTimeParams();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.ResultWriteTimeStart)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out timeParams.MaxShiftTime))
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out timeParams.MinShiftTime))
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out timeParams.MaxChannelDelay))
                return false;
            return true;
        }
        #endregion
        #region CommandWriteTimeEnd

        /// <summary>
        /// Carries the password and the time to set. DecodeWriteTimeEnd parses the result.
        /// </summary>
        public byte[] CommandWriteTimeEnd(string writePassword, DateTime dateTime)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.WriteTimeEnd };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(writePassword, ref answer, ref offset);
            ProtocolHelper.DateTimeToData(dateTime, ref answer, ref offset, FirstHigh);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The reply gives the time written, a one-byte result enum, the applied shift as a signed
        /// 64-bit value (so it can be negative), and a 16-bit channel delay.
        /// </summary>
        public bool DecodeWriteTimeEnd(byte[] command, out CommandHeaderFromMeter header, out WriteTimeResultParams resultParams)
        {
            resultParams = new WriteTimeResultParams();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.ResultWriteTimeEnd)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out resultParams.WriteTime))
                return false;
            if (!ValueUtils.DataToEnum(command, ref offset, 1, out resultParams.WriteResult))
                return false;
            if (!ValueUtils.DataToInt64(command, ref offset, FirstHigh, out resultParams.ShiftTime))
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out resultParams.ChannelDelay))
                return false;
            return true;
        }
        #endregion
        #region CommandWriteLoadState

        /// <summary>
        /// The payload is the load state as one byte and then the relay number as one byte.
        /// DecodeWriteLoadState reads them back in the same order.
        /// </summary>
        public byte[] CommandWriteLoadState(string writePassword, LoadStateParams loadState)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.WriteLoadState };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(writePassword, ref answer, ref offset);
            ValueUtils.ByteToData((byte)loadState.LoadState, ref answer, ref offset);
            ValueUtils.ByteToData(loadState.RelayNumber, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The reply echoes the load state and the relay number, in the order the request wrote
        /// them.
        /// </summary>
        public bool DecodeWriteLoadState(byte[] command, out CommandHeaderFromMeter header, out LoadStateParams loadState)
        {
            loadState = new LoadStateParams();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.ResultWriteLoadState)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ValueUtils.DataToEnum(command, ref offset, 1, out loadState.LoadState))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out loadState.RelayNumber))
                return false;
            return true;
        }
        #endregion
        #region CommandWriteTariffSchedule

        /// <summary>
        /// The schedule is preceded by the start time from which it applies. ProtocolSchedule
        /// encodes the body without a byte-order argument, and DecodeTariffSchedule reads it back
        /// the same way.
        /// </summary>
        public byte[] CommandWriteTariffSchedule(string writePassword, DateTime startTime, ScheduleParams<byte> tariffSchedule)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.WriteTariffSchedule };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(writePassword, ref answer, ref offset);
            ProtocolHelper.DateTimeToData(startTime, ref answer, ref offset, FirstHigh);
            ProtocolSchedule.ScheduleParamsToData(tariffSchedule, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The reply summarizes the accepted schedule: its start time, four one-byte counts
        /// (seasons, weeks, days, special days), and a 16-bit checksum value. The caller can
        /// compare these with what was sent. The parsing is identical to DecodeWritePushSchedule
        /// except for the expected reply code.
        /// </summary>
        public bool DecodeWriteTariffSchedule(byte[] command, out CommandHeaderFromMeter header, out DateTime startTime, out WriteScheduleParams writeSchedule)
        {
            writeSchedule = new WriteScheduleParams();
            startTime = new DateTime();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.ResultWriteTariffSchedule)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out startTime))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out writeSchedule.CountSeasons))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out writeSchedule.CountWeeks))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out writeSchedule.CountDays))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out writeSchedule.CountSpecialDays))
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writeSchedule.ScheduleCrc))
                return false;
            return true;
        }
        #endregion
        #region CommandWritePushSchedule

        /// <summary>
        /// Same layout as CommandWriteTariffSchedule, except that the schedule entries are push
        /// states instead of tariff bytes and the command code is WritePushSchedule.
        /// </summary>
        public byte[] CommandWritePushSchedule(string writePassword, DateTime startTime, ScheduleParams<PushState> pushSchedule)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.WritePushSchedule };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(writePassword, ref answer, ref offset);
            ProtocolHelper.DateTimeToData(startTime, ref answer, ref offset, FirstHigh);
            ProtocolSchedule.ScheduleParamsToData(pushSchedule, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// Parses the same summary fields as DecodeWriteTariffSchedule, but accepts only the
        /// ResultWritePushSchedule reply code.
        /// </summary>
        public bool DecodeWritePushSchedule(byte[] command, out CommandHeaderFromMeter header, out DateTime startTime, out WriteScheduleParams writeSchedule)
        {
            writeSchedule = new WriteScheduleParams();
            startTime = new DateTime();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.ResultWritePushSchedule)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ProtocolHelper.DataToDateTime(command, ref offset, FirstHigh, out startTime))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out writeSchedule.CountSeasons))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out writeSchedule.CountWeeks))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out writeSchedule.CountDays))
                return false;
            if (!ValueUtils.DataToByte(command, ref offset, out writeSchedule.CountSpecialDays))
                return false;
            if (!ValueUtils.DataToUInt16(command, ref offset, FirstHigh, out writeSchedule.ScheduleCrc))
                return false;
            return true;
        }
        #endregion
        #region CommandWriteInstants

        /// <summary>
        /// The count is cast to one byte, and the loop is bounded by that cast value. With 300
        /// values the count byte is 44, and only the first 44 values are serialized, so the count
        /// always matches what follows.
        /// </summary>
        public byte[] CommandWriteInstants(string writePassword, InstantaneousValue[] instantValues)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.WriteInstants };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(writePassword, ref answer, ref offset);
            byte countValues = (byte)Utils.Length(instantValues);
            ValueUtils.ByteToData(countValues, ref answer, ref offset);
            for (int i = 0; i < countValues; i++)
                InstantValueToData(instantValues[i], ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The reply lists the value types the meter reports back for the write. Unlike most
        /// decoders, it starts from an empty array, so the output is never null after a meter-side
        /// error.
        /// </summary>
        public bool DecodeWriteInstants(byte[] command, out CommandHeaderFromMeter header, out ValueType[] valueTypes)
        {
            valueTypes = new ValueType[0];
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.ResultWriteInstants)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ValueUtils.DataToByte(command, ref offset, out byte countValues))
                return false;
            valueTypes = new ValueType[countValues];
            for (int i = 0; i < countValues; i++)
                if (!ValueUtils.DataToEnum(command, ref offset, 1, out valueTypes[i]))
                    return false;
            return true;
        }
        #endregion
        #region CommandWriteLcdParams

        /// <summary>
        /// Each LCD entry is written as two bytes, the value type and then the tariff number, after
        /// a one-byte count. As in CommandWriteInstants, the count and the loop both use the
        /// byte-cast length.
        /// </summary>
        public byte[] CommandWriteLcdParams(string writePassword, LcdValueParams[] lcdValues)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.WriteLcdParams };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(writePassword, ref answer, ref offset);
            byte lcdCount = (byte)Utils.Length(lcdValues);
            ValueUtils.ByteToData(lcdCount, ref answer, ref offset);
            for (int i = 0; i < lcdCount; i++)
            {
                ValueUtils.ByteToData((byte)lcdValues[i].ValueType, ref answer, ref offset);
                ValueUtils.ByteToData((byte)lcdValues[i].TariffNumber, ref answer, ref offset);
            }
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// lcdValues starts as an empty array, so a meter-side error leaves it empty rather than
        /// null.
        /// </summary>
        public bool DecodeWriteLcdParams(byte[] command, out CommandHeaderFromMeter header, out LcdValueParams[] lcdValues)
        {
            lcdValues = new LcdValueParams[0];
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.ResultWriteLcdParams)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!DataToLcdValues(command, ref offset, out lcdValues))
                return false;
            return true;
        }
        #endregion
        #region CommandWriteTimeBroadcast

        /// <summary>
        /// Writes MaxShiftTime (32-bit), MinShiftTime (16-bit) and then the time to set. Unlike
        /// CommandWriteTimeStart, it carries no channel delay and ends with a time value. No
        /// matching decoder is defined in this class.
        /// </summary>
        public byte[] CommandWriteTimeBroadcast(string writePassword, WriteTimeBroadcastParams timeParams)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.WriteTimeBroadcast };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(writePassword, ref answer, ref offset);
            ValueUtils.UInt32ToData(timeParams.MaxShiftTime, ref answer, ref offset, FirstHigh);
            ValueUtils.UInt16ToData(timeParams.MinShiftTime, ref answer, ref offset, FirstHigh);
            ProtocolHelper.DateTimeToData(timeParams.WriteTime, ref answer, ref offset, FirstHigh);
            return ValueUtils.GetData(answer, 0, offset);
        }
        #endregion
        #region CommandSendTransparentData

        /// <summary>
        /// After the password come a destination byte and a one-byte count. Each command then
        /// follows as a length byte, the raw bytes and a timeout period. Lengths are cast to one
        /// byte: a 300-byte command casts to 44, and only its first 44 bytes are copied, so the
        /// length byte matches the bytes written.
        /// </summary>
        public byte[] CommandSendTransparentData(string writePassword, TransparentDestination destination, TransparentCommand[] commands)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.SendTransparentData };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(writePassword, ref answer, ref offset);
            ValueUtils.ByteToData((byte)destination, ref answer, ref offset);
            byte commandsCount = (byte)Utils.Length(commands);
            ValueUtils.ByteToData(commandsCount, ref answer, ref offset);
            for (int i = 0; i < commandsCount; i++)
            {
                byte commandLength = (byte)Utils.Length(commands[i].Command);
                ValueUtils.ByteToData(commandLength, ref answer, ref offset);
                ValueUtils.ArrayToData(commands[i].Command, 0, ref answer, ref offset, commandLength);
                ProtocolHelper.PeriodToData(commands[i].Timeout, ref answer, ref offset, FirstHigh);
            }
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The reply is a one-byte count of answers, each one a length byte followed by that many
        /// raw bytes. The timeouts from the request are not echoed, and answers stays null on a
        /// meter-side error.
        /// </summary>
        public bool DecodeTransparentData(byte[] command, out CommandHeaderFromMeter header, out TransparentAnswer[] answers)
        {
            answers = null;
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.TransparentData)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ValueUtils.DataToByte(command, ref offset, out byte countAnswers))
                return false;
            answers = new TransparentAnswer[countAnswers];
            for (int i = 0; i < countAnswers; i++)
            {
                if (!ValueUtils.DataToByte(command, ref offset, out byte answerByte))
                    return false;
                // The buffer is sized from the length byte before DataToArray fills it, so a
                // length of 0 gives an empty answer instead of null.
                answers[i].Answer = new byte[answerByte];
                if (!ValueUtils.DataToArray(command, ref offset, ref answers[i].Answer, 0, answerByte))
                    return false;
            }
            return true;
        }
        #endregion
        #region CommandSetTcpConnect

        /// <summary>
        /// The address is written with a one-byte length prefix from GetStringSize and then the
        /// text in ProtocolHelper.TextEncoding. After it come the port, the retry count, the
        /// connection time, the idle timeout and the serial port number. DecodeSetTcpConnect reads
        /// these fields in the same order.
        /// </summary>
        public byte[] CommandSetTcpConnect(string writePassword, ConnectParams connectParams)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.SetTcpConnect };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(writePassword, ref answer, ref offset);
            ValueUtils.ByteToData(GetStringSize(connectParams.Address), ref answer, ref offset);
            ValueUtils.StringToData(connectParams.Address, ref answer, ref offset, ProtocolHelper.TextEncoding);
            ValueUtils.UInt16ToData(connectParams.TcpPort, ref answer, ref offset, FirstHigh);
            ValueUtils.ByteToData(connectParams.CountTryConnect, ref answer, ref offset);
            ValueUtils.UInt16ToData(connectParams.ConnectionTime, ref answer, ref offset, FirstHigh);
            ValueUtils.UInt16ToData(connectParams.IdleTimeout, ref answer, ref offset, FirstHigh);
            ValueUtils.ByteToData(connectParams.SerialPortNumber, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// The reply echoes every connection field in request order and adds one trailing byte for
        /// the resulting connection state. connectState stays None when the meter reports an error.
        /// </summary>
        public bool DecodeSetTcpConnect(byte[] command, out CommandHeaderFromMeter header, out ConnectParams connectParams, out ConnectState connectState)
        {
            connectParams = new ConnectParams();
            connectState = ConnectState.None;
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.ResultSetTcpConnect)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            // This length byte counts encoded bytes, not characters. DataToString consumes exactly
            // that many bytes before the port is read.
            if (!ValueUtils.DataToByte(command, ref offset, out byte ipLength))
                return false;
            if (!ValueUtils.DataToString(command, ref offset, ipLength, ProtocolHelper.TextEncoding, out connectParams.Address))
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
            if (!ValueUtils.DataToEnum(command, ref offset, 1, out connectState))
                return false;
            return true;
        }
        #endregion
        #region CommandWriteFirmware

        /// <summary>
        /// Firmware update frames start with a flags byte and a request-type byte, followed by a
        /// body chosen by the request type. FU_STATE_REQ and FU_KILL_REQ carry no body. A type not
        /// listed throws ArgumentOutOfRangeException, so no bytes are returned for it.
        /// </summary>
        public byte[] CommandWriteFirmware(string writePassword, FirmwareDataParams dataParams)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.WriteFirmware };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(writePassword, ref answer, ref offset);
            // Only the low two bits of DFUVersion are kept, and bit 2 requests an answer. For
            // example, DFUVersion 5 masks to 1, and with AnswerRequired the byte becomes 1 | 4 =
            // 5.
            byte versionAck = (byte)(dataParams.DFUVersion & 3);
            if (dataParams.AnswerRequired)
                versionAck |= 4;
            ValueUtils.ByteToData(versionAck, ref answer, ref offset);
            ValueUtils.ByteToData((byte)dataParams.RequestType, ref answer, ref offset);
            switch (dataParams.RequestType)
            {
                case FirmwareRequestType.FU_INIT_REQ:
                    ValueUtils.ByteToData((byte)dataParams.FU_INIT_REQ.PageSize, ref answer, ref offset);
                    ValueUtils.UInt32ToData(dataParams.FU_INIT_REQ.FileSize, ref answer, ref offset, FirstHigh);
                    ValueUtils.UInt32ToData(dataParams.FU_INIT_REQ.FileCRC, ref answer, ref offset, FirstHigh);
                    ValueUtils.UInt16ToData(dataParams.FU_INIT_REQ.Reserve, ref answer, ref offset, FirstHigh);
                    break;
                case FirmwareRequestType.FU_EXEC_REQ:
                    ValueUtils.UInt16ToData(dataParams.FU_EXEC_REQ.RestartTimer, ref answer, ref offset, FirstHigh);
                    ValueUtils.UInt16ToData(dataParams.FU_EXEC_REQ.SafetyTimer, ref answer, ref offset, FirstHigh);
                    break;
                case FirmwareRequestType.FU_DATA:
                    ValueUtils.UInt32ToData(dataParams.FU_DATA.PageIndex, ref answer, ref offset, FirstHigh);
                    // The page bytes follow the page index with no length prefix, so the receiver
                    // has to take the page size from the frame length or from the size announced
                    // in FU_INIT_REQ.
                    ValueUtils.ArrayToData(dataParams.FU_DATA.PageData, 0, ref answer, ref offset, Utils.Length(dataParams.FU_DATA.PageData));
                    break;
                case FirmwareRequestType.FU_MISS_REQ:
                    ValueUtils.UInt32ToData(dataParams.FU_MISS_REQ.PageIndex, ref answer, ref offset, FirstHigh);
                    break;
                case FirmwareRequestType.FU_INFO_REQ:
                    // The requested info parameter ids are sent as raw bytes without a count, so
                    // the end of the payload marks the end of the list.
                    ValueUtils.ArrayToData(dataParams.FU_INFO_REQ.InfoParamsIds, 0, ref answer, ref offset, Utils.Length(dataParams.FU_INFO_REQ.InfoParamsIds));
                    break;
                // In C# the position of default among the case labels does not matter. The two
                // request types listed after it still take their own empty branch and do not
                // throw.
                default:
                    throw new ArgumentOutOfRangeException("RequestType");
                case FirmwareRequestType.FU_STATE_REQ:
                case FirmwareRequestType.FU_KILL_REQ:
                    break;
            }
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// Decodes firmware update responses. Only the low two bits of the first byte are kept as
        /// the version, and the request-type byte selects which sub-structure of receiveParams is
        /// filled. Request types not handled in the switch leave every sub-structure at its default
        /// and still return true.
        /// </summary>
        public bool DecodeWriteFirmware(byte[] command, out CommandHeaderFromMeter header, out FirmwareReceiveParams receiveParams)
        {
            receiveParams = new FirmwareReceiveParams();
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.ResultWriteFirmware)
                return false;
            if (header.ErrorCode != ErrorCode.NoError)
                return true;
            if (!ValueUtils.DataToByte(command, ref offset, out byte dfuAck))
                return false;
            receiveParams.DFUVersion = (byte)(dfuAck & 3);
            if (!ValueUtils.DataToEnum(command, ref offset, 1, out receiveParams.RequestType))
                return false;

            switch (receiveParams.RequestType)
            {
                case FirmwareRequestType.FU_STATE_RSP:
                    if (!ValueUtils.DataToEnum(command, ref offset, 1, out receiveParams.FU_STATE_RSP.Status))
                        return false;
                    if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out receiveParams.FU_STATE_RSP.FileCRC))
                        return false;
                    // The extra fields depend on the reported status: a received page count only
                    // while RECEIVING, and a 32-bit status plus an error byte only on EXCEPTION.
                    // Any other status stops after the CRC.
                    if (receiveParams.FU_STATE_RSP.Status == FirmwareReceiveParams.FU_STATE_RSP_Params.DFUStatus.RECEIVING)
                        if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out receiveParams.FU_STATE_RSP.ReceivedPagesCount))
                            return false;
                    if (receiveParams.FU_STATE_RSP.Status == FirmwareReceiveParams.FU_STATE_RSP_Params.DFUStatus.EXCEPTION)
                    {
                        if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out receiveParams.FU_STATE_RSP.uStatus))
                            return false;
                        if (!ValueUtils.DataToEnum(command, ref offset, 1, out receiveParams.FU_STATE_RSP.ErrorCode))
                            return false;
                    }
                    break;
                case FirmwareRequestType.FU_MISS_BITMAP:
                    if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out receiveParams.FU_MISS_BITMAP.ReceivedPagesCount))
                        return false;
                    if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out receiveParams.FU_MISS_BITMAP.PageIndex))
                        return false;
                    // The bitmask takes every byte left after the page index. The remaining length
                    // is computed from the current offset, so it depends on the two 32-bit reads
                    // above having advanced the offset.
                    if (!ValueUtils.DataToArray(command, ref offset, ref receiveParams.FU_MISS_BITMAP.BitMask, 0, command.Length - offset))
                        return false;
                    break;
                case FirmwareRequestType.FU_MISS_LIST:
                    if (!ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out receiveParams.FU_MISS_LIST.ReceivedPagesCount))
                        return false;
                    List<uint> Page_Numbers = new List<uint>();
                    // Page numbers are read until DataToUInt32 returns false. The list is not
                    // length-prefixed, so a failed read ends it instead of failing the reply.
                    while (ValueUtils.DataToUInt32(command, ref offset, FirstHigh, out uint pageNumber))
                        Page_Numbers.Add(pageNumber);
                    receiveParams.FU_MISS_LIST.PagesNumbers = Page_Numbers.ToArray();
                    break;
                case FirmwareRequestType.FU_INFO_RSP:
                    List<FirmwareReceiveParams.FU_INFO_RSP_Params.FU_INFO_RSP_Params_Item> Info_Params = new List<FirmwareReceiveParams.FU_INFO_RSP_Params.FU_INFO_RSP_Params_Item>();
                    // Info items are read one after another until a read fails. An item cut short
                    // anywhere is dropped without error, and the method still returns true with
                    // the items completed before it.
                    while (true)
                    {
                        FirmwareReceiveParams.FU_INFO_RSP_Params.FU_INFO_RSP_Params_Item item = new FirmwareReceiveParams.FU_INFO_RSP_Params.FU_INFO_RSP_Params_Item();
                        if (!ValueUtils.DataToEnum(command, ref offset, 1, out item.ParameterId))
                            break;
                        if (!ValueUtils.DataToByte(command, ref offset, out byte dataLength))
                            break;
                        if (!ValueUtils.DataToArray(command, ref offset, ref item.Data, 0, dataLength))
                            break;
                        Info_Params.Add(item);
                    }
                    receiveParams.FU_INFO_RSP.Answer = Info_Params.ToArray();
                    break;
            }
            return true;
        }
        #endregion
        #region CommandReboot

        /// <summary>
        /// The request is the reboot command code followed by the given password. There is no other
        /// payload.
        /// </summary>
        public byte[] CommandReboot(string rebootPassword)
        {
            int offset = 0;
            byte[] answer = new byte[100];
            var header = new CommandHeaderToMeter { Command = CommandToMeter.Reboot };
            CommandHeaderToMeterToData(header, ref answer, ref offset);
            PasswordToData(rebootPassword, ref answer, ref offset);
            return ValueUtils.GetData(answer, 0, offset);
        }

        /// <summary>
        /// Only the reply code is checked, and ErrorCode is not examined here. A true result
        /// therefore means only that the meter replied to the reboot, and the caller must still
        /// inspect header.ErrorCode.
        /// </summary>
        public bool DecodeReboot(byte[] command, out CommandHeaderFromMeter header)
        {
            int offset = 0;
            if (!DataToCommandHeaderFromMeter(command, ref offset, out header))
                return false;
            if (header.Command != CommandFromMeter.ResultReboot)
                return false;
            return true;
        }
        #endregion

        /// <summary>
        /// Reads a type byte, a length byte and that many raw data bytes, then asks
        /// GetSpecificPassport to convert them into a typed subclass. On any failure the output
        /// stays null, and the shared offset may already have moved past part of the record.
        /// </summary>
        private bool DataToPassportParam(byte[] data, ref int offset, out PassportParam passportParam)
        {
            passportParam = null;
            PassportParam param = new PassportParam();
            if (!ValueUtils.DataToEnum(data, ref offset, 1, out param.ParamType))
                return false;
            if (!ValueUtils.DataToByte(data, ref offset, out byte length))
                return false;
            if (!ValueUtils.DataToArray(data, ref offset, ref param.Data, 0, length))
                return false;
            // param is both the input and the out target. GetSpecificPassport first assigns its
            // input to the output, so unknown types come back as the raw parameter unchanged.
            if (!GetSpecificPassport(param, out param))
                return false;
            passportParam = param;
            return true;
        }

        /// <summary>
        /// Re-parses the raw Data bytes of a passport parameter from offset 0 and builds a numeric,
        /// string or boolean subclass depending on its type. Types without a case keep the generic
        /// object with the raw bytes. A short Data array makes the conversion fail, which fails the
        /// whole passport decode.
        /// </summary>
        private bool GetSpecificPassport(PassportParam passportParam, out PassportParam specificParam)
        {
            specificParam = passportParam;
            int offset = 0;
            switch (passportParam.ParamType)
            {
                case PassportParamType.CurrentRatio:
                case PassportParamType.VoltageRatio:
                    PassportDoubleParam paramUInt16 = new PassportDoubleParam(passportParam.ParamType);
                    // Two-byte ratios are read as an unsigned 16-bit value and stored as the
                    // double Value without scaling.
                    if (!ValueUtils.DataToUInt16(passportParam.Data, ref offset, FirstHigh, out ushort valueUInt16))
                        return false;
                    paramUInt16.Value = valueUInt16;
                    specificParam = paramUInt16;
                    break;
                case PassportParamType.VoltageNominal:
                case PassportParamType.VoltageMatched:
                    PassportDoubleParam paramUInt24M1 = new PassportDoubleParam(passportParam.ParamType);
                    if (!DataToUInt24M100(passportParam.Data, ref offset, out paramUInt24M1.Value))
                        return false;
                    specificParam = paramUInt24M1;
                    break;
                case PassportParamType.CurrentNominal:
                case PassportParamType.CurrentMaximum:
                    PassportDoubleParam paramUInt24M2 = new PassportDoubleParam(passportParam.ParamType);
                    if (!DataToUInt24M1000(passportParam.Data, ref offset, out paramUInt24M2.Value))
                        return false;
                    specificParam = paramUInt24M2;
                    break;
                case PassportParamType.ActiveEnergyPulseConst:
                case PassportParamType.ReactiveEnergyPulseConst:
                    PassportDoubleParam paramUInt64 = new PassportDoubleParam(passportParam.ParamType);
                    if (!DataToUInt32M1000(passportParam.Data, ref offset, out paramUInt64.Value))
                        return false;
                    specificParam = paramUInt64;
                    break;
                case PassportParamType.FrequencyNominal:
                    PassportDoubleParam paramUInt8 = new PassportDoubleParam(passportParam.ParamType);
                    if (!ValueUtils.DataToByte(passportParam.Data, ref offset, out byte valueUInt8))
                        return false;
                    paramUInt8.Value = valueUInt8;
                    specificParam = paramUInt8;
                    break;
                case PassportParamType.MeterModel:
                case PassportParamType.VersionModification:
                    PassportStringParam paramString = new PassportStringParam(passportParam.ParamType);
                    // The text uses the whole Data array, because the outer length byte already
                    // bounded it to this parameter.
                    if (!ValueUtils.DataToString(passportParam.Data, ref offset, Utils.Length(passportParam.Data), ProtocolHelper.TextEncoding, out paramString.Value))
                        return false;
                    specificParam = paramString;
                    break;
                case PassportParamType.RelayLoadExist:
                    PassportBooleanParam paramBool = new PassportBooleanParam(passportParam.ParamType);
                    if (!ValueUtils.DataToBool(passportParam.Data, ref offset, out paramBool.Value))
                        return false;
                    specificParam = paramBool;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Every reply starts with a timestamp, a one-byte command code and a one-byte error code.
        /// The offset is left just past this header, which is where each Decode* method continues
        /// reading its payload.
        /// </summary>
        private bool DataToCommandHeaderFromMeter(byte[] data, ref int offset, out CommandHeaderFromMeter commandHeader)
        {
            commandHeader = new CommandHeaderFromMeter();
            if (!ProtocolHelper.DataToDateTime(data, ref offset, FirstHigh, out commandHeader.DateTime))
                return false;
            if (!ValueUtils.DataToEnum(data, ref offset, 1, out commandHeader.Command))
                return false;
            if (!ValueUtils.DataToEnum(data, ref offset, 1, out commandHeader.ErrorCode))
                return false;
            return true;
        }

        /// <summary>
        /// The outgoing header is a single command-code byte with no timestamp, so it is shorter
        /// than the header the meter sends back. Each builder writes it first, so it sits at offset
        /// 0 of every request.
        /// </summary>
        private void CommandHeaderToMeterToData(CommandHeaderToMeter header, ref byte[] data, ref int offset)
        {
            ValueUtils.ByteToData((byte)header.Command, ref data, ref offset);
        }
        #endregion
    }
}
