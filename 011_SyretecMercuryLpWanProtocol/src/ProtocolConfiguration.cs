/*
 * Converts meter configuration records between typed ConfigParams objects and a byte stream, in
 * both directions. To write, ConfigParamsToData tests the runtime type and calls a per-kind
 * writer. That writer serializes the fields into the object's own Data array from offset 0, then
 * ConfigParamsToData2 appends the common header (meter number, type byte, length) and that payload
 * to the caller's buffer at the shared offset. To read, DataToConfigParams takes the header and
 * copies the payload, and GetSpecificConfig then runs a per-kind reader chosen by ConfigType over
 * the payload from its own offset 0. Each reader must take fields in exactly the order its writer
 * emits them.
 */
using Syretec.Types;
using System;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Holds no state. Every method works only on its arguments, and the ref data/offset pair is
    /// the one cursor passed down through nested writers and readers. The firstHigh flag goes to
    /// each multi-byte value helper, and single bytes and strings do not use it.
    /// </summary>
    public static class ProtocolConfiguration
    {
        #region Pack/Unpack сериализация

        /// <summary>
        /// Tests the object against each concrete config type in turn with as-casts. Each test is
        /// independent, with no else, so the object is written by whichever branches its runtime
        /// type satisfies. A plain ConfigParams instance or a null reference matches none of the
        /// casts, so nothing is written and data and offset are left as they were.
        /// </summary>
        public static void ConfigParamsToData(ConfigParams configParams, ref byte[] data, ref int offset, bool firstHigh)
        {
            var configDataChannels = configParams as ConfigDataChannels;
            if (configDataChannels != null)
                ConfigDataChannelsToData(configDataChannels, ref data, ref offset, firstHigh);

            var configMeterParams = configParams as ConfigMeterParams;
            if (configMeterParams != null)
                ConfigMeterParamsToData(configMeterParams, ref data, ref offset, firstHigh);

            var configTimezone = configParams as ConfigTimezone;
            if (configTimezone != null)
                ConfigTimezoneToData(configTimezone, ref data, ref offset, firstHigh);

            var configSummerTime = configParams as ConfigSummerTime;
            if (configSummerTime != null)
                ConfigSummerTimeToData(configSummerTime, ref data, ref offset);

            var configTariffSchedule = configParams as ConfigTariffSchedule;
            if (configTariffSchedule != null)
                ConfigTariffScheduleToData(configTariffSchedule, ref data, ref offset, firstHigh);

            var configPushSchedule = configParams as ConfigPushSchedule;
            if (configPushSchedule != null)
                ConfigPushScheduleToData(configPushSchedule, ref data, ref offset, firstHigh);

            var configArchiveParams = configParams as ConfigArchiveParams;
            if (configArchiveParams != null)
                ConfigArchiveParamsToData(configArchiveParams, ref data, ref offset, firstHigh);

            var configInstantParams = configParams as ConfigInstantParams;
            if (configInstantParams != null)
                ConfigInstantParamsToData(configInstantParams, ref data, ref offset, firstHigh);

            var configEventsParams = configParams as ConfigEventsParams;
            if (configEventsParams != null)
                ConfigEventsParamsToData(configEventsParams, ref data, ref offset, firstHigh);

            var configPasswords = configParams as ConfigPasswords;
            if (configPasswords != null)
                ConfigPasswordsToData(configPasswords, ref data, ref offset, firstHigh);

            var configStringParam = configParams as ConfigStringParam;
            if (configStringParam != null)
                ConfigStringParamToData(configStringParam, ref data, ref offset, firstHigh);

            var configNtpParams = configParams as ConfigNtpParams;
            if (configNtpParams != null)
                ConfigNtpParamsToData(configNtpParams, ref data, ref offset, firstHigh);

            var configDayTraffic = configParams as ConfigDayTraffic;
            if (configDayTraffic != null)
                ConfigDayTrafficToData(configDayTraffic, ref data, ref offset, firstHigh);

            var configCommunicateSerial = configParams as ConfigCommunicateSerial;
            if (configCommunicateSerial != null)
                ConfigCommunicateSerialToData(configCommunicateSerial, ref data, ref offset, firstHigh);

            var configCommunicateOsVersion = configParams as ConfigCommunicateOsVersion;
            if (configCommunicateOsVersion != null)
                ConfigCommunicateOsVersionToData(configCommunicateOsVersion, ref data, ref offset, firstHigh);

            var configCommunicateSoftVersion = configParams as ConfigCommunicateSoftVersion;
            if (configCommunicateSoftVersion != null)
                ConfigCommunicateSoftVersionToData(configCommunicateSoftVersion, ref data, ref offset, firstHigh);

            var configCommunicateHardVersion = configParams as ConfigCommunicateHardVersion;
            if (configCommunicateHardVersion != null)
                ConfigCommunicateHardVersionToData(configCommunicateHardVersion, ref data, ref offset, firstHigh);

            var configDataChannels2 = configParams as ConfigDataChannels2;
            if (configDataChannels2 != null)
                ConfigDataChannels2ToData(configDataChannels2, ref data, ref offset, firstHigh);

            var configGsmChannels = configParams as ConfigGsmChannels;
            if (configGsmChannels != null)
                ConfigGsmChannelsToData(configGsmChannels, ref data, ref offset, firstHigh);

            var configDirectChannels = configParams as ConfigDirectChannels;
            if (configDirectChannels != null)
                ConfigDirectChannelsToData(configDirectChannels, ref data, ref offset, firstHigh);
        }

        /// <summary>
        /// The payload is a one-byte channel count followed by each channel as a size-prefixed
        /// record. It is built in config.Data, which is reset to null first so nothing from an
        /// earlier call survives, and then framed by ConfigParamsToData2. Writing replaces the Data
        /// field of the passed object.
        /// </summary>
        public static void ConfigDirectChannelsToData(ConfigDirectChannels config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            // Separate cursor into config.Data; the caller's offset moves only when
            // ConfigParamsToData2 copies the finished payload.
            int offsetDirect = 0;

            // The loop bound is this same byte, so the number of records written always equals the
            // count byte the reader will see.
            byte channelsCount = (byte)config.Channels.Length();
            ValueUtils.ByteToData(channelsCount, ref config.Data, ref offsetDirect);

            for (int i = 0; i < channelsCount; i++)
            {
                DirectChannelToData(config.Channels[i], ref config.Data, ref offsetDirect, firstHigh);
            }

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Writes one channel as [size][fields], where size counts only the bytes after the size
        /// byte itself. The fields are channel number, length-prefixed address, TCP port, connect
        /// timeout and idle timeout as UInt16 values, then the serial port number byte.
        /// </summary>
        public static void DirectChannelToData(DirectChannel directChannel, ref byte[] data, ref int offset, bool firstHigh)
        {
            // Remember where the size byte goes. A zero placeholder is written now because the
            // size is known only after every field has been written.
            int offsetParamsSize = offset;

            ValueUtils.ByteToData(0, ref data, ref offset);

            ValueUtils.ByteToData(directChannel.ChannelNumber, ref data, ref offset);
            StringToData(directChannel.Address, ref data, ref offset);
            ValueUtils.UInt16ToData(directChannel.TcpPort, ref data, ref offset, firstHigh);
            ValueUtils.UInt16ToData(directChannel.ConnectTimeout, ref data, ref offset, firstHigh);
            ValueUtils.UInt16ToData(directChannel.IdleTimeout, ref data, ref offset, firstHigh);
            ValueUtils.ByteToData(directChannel.SerialPortNumber, ref data, ref offset);

            // Size excludes the placeholder itself. Example: placeholder at 10, fields written
            // from 11 up to 23, gives 23 - 10 - 1 = 12.
            int paramsSize = offset - offsetParamsSize - 1;
            if (paramsSize > Byte.MaxValue)
                throw new Exception(string.Format("ProtocolConfiguration.DirectChannelToData, Parameters size is too large, ParamsSize={0}", paramsSize));
            // Back-patches the size at the saved position. offsetParamsSize is a local copy, so
            // the caller's offset stays at the end of the record.
            ValueUtils.ByteToData((byte)paramsSize, ref data, ref offsetParamsSize);
        }

        /// <summary>
        /// Same layout as the direct channel list: one count byte, then size-prefixed GsmChannel
        /// records, with the whole payload framed by ConfigParamsToData2.
        /// </summary>
        public static void ConfigGsmChannelsToData(ConfigGsmChannels config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetGsm = 0;

            byte channelsCount = (byte)config.Channels.Length();
            ValueUtils.ByteToData(channelsCount, ref config.Data, ref offsetGsm);

            for (int i = 0; i < channelsCount; i++)
            {
                GsmChannelToData(config.Channels[i], ref config.Data, ref offsetGsm, firstHigh);
            }

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Record fields in order: channel type and kind as single bytes cast from their enums,
        /// return-to-main timeout as UInt16, five length-prefixed strings (APN, APN user, APN
        /// password, PIN code, NTP server), then NTP port and NTP period as UInt16. Each string can
        /// take up to 256 bytes with its prefix, so the record can outgrow the one-byte size field.
        /// That case throws instead of wrapping.
        /// </summary>
        public static void GsmChannelToData(GsmChannel gsmChannel, ref byte[] data, ref int offset, bool firstHigh)
        {
            int offsetParamsSize = offset;
            ValueUtils.ByteToData(0, ref data, ref offset);

            ValueUtils.ByteToData((byte)gsmChannel.ChannelType, ref data, ref offset);
            ValueUtils.ByteToData((byte)gsmChannel.ChannelKind, ref data, ref offset);
            ValueUtils.UInt16ToData(gsmChannel.ReturnToMainTimeout, ref data, ref offset, firstHigh);
            StringToData(gsmChannel.Apn, ref data, ref offset);
            StringToData(gsmChannel.ApnUser, ref data, ref offset);
            StringToData(gsmChannel.ApnPassword, ref data, ref offset);
            StringToData(gsmChannel.PinCode, ref data, ref offset);
            StringToData(gsmChannel.NtpServer, ref data, ref offset);
            ValueUtils.UInt16ToData(gsmChannel.NtpPort, ref data, ref offset, firstHigh);
            ValueUtils.UInt16ToData(gsmChannel.NtpPeriod, ref data, ref offset, firstHigh);

            // Counts everything written after the placeholder. The strings make this value vary
            // from channel to channel.
            int paramsSize = offset - offsetParamsSize - 1;
            if (paramsSize > Byte.MaxValue)
                throw new Exception(string.Format("ProtocolConfiguration.GsmChannelToData, Parameters size is too large, ParamsSize={0}", paramsSize));
            ValueUtils.ByteToData((byte)paramsSize, ref data, ref offsetParamsSize);
        }

        /// <summary>
        /// The payload holds two lists, main then reserve. Each list is a count byte followed by
        /// size-prefixed DataChannelParams2 records. The channelsCount variable is reused for the
        /// second list after the first loop ends.
        /// </summary>
        public static void ConfigDataChannels2ToData(ConfigDataChannels2 config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetChannels = 0;

            byte channelsCount = (byte)config.MainChannels.Length();
            ValueUtils.ByteToData(channelsCount, ref config.Data, ref offsetChannels);
            for (int i = 0; i < channelsCount; i++)
            {
                DataChannelParams2ToData(config.MainChannels[i], ref config.Data, ref offsetChannels, firstHigh);
            }
            channelsCount = (byte)config.ReserveChannels.Length();
            ValueUtils.ByteToData(channelsCount, ref config.Data, ref offsetChannels);
            for (int i = 0; i < channelsCount; i++)
            {
                DataChannelParams2ToData(config.ReserveChannels[i], ref config.Data, ref offsetChannels, firstHigh);
            }
            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Fields in order: protocol byte, length-prefixed address, port as UInt16, meter-state
        /// period through ProtocolHelper.PeriodToData, settings byte, ack timeout byte and ack try
        /// count byte. The enums are cast to one byte each, the width the reader expects.
        /// </summary>
        public static void DataChannelParams2ToData(DataChannelParams2 dataChannel, ref byte[] data, ref int offset, bool firstHigh)
        {
            int offsetParamsSize = offset;
            ValueUtils.ByteToData(0, ref data, ref offset);

            ValueUtils.ByteToData((byte)dataChannel.Protocol, ref data, ref offset);
            StringToData(dataChannel.Address, ref data, ref offset);
            ValueUtils.UInt16ToData(dataChannel.Port, ref data, ref offset, firstHigh);
            ProtocolHelper.PeriodToData(dataChannel.MeterStatePeriod, ref data, ref offset, firstHigh);
            ValueUtils.ByteToData((byte)dataChannel.Settings, ref data, ref offset);
            ValueUtils.ByteToData(dataChannel.AckTimeout, ref data, ref offset);
            ValueUtils.ByteToData(dataChannel.AckTryCount, ref data, ref offset);

            // Measured from the size byte, so DataToDataChannelParams2 can jump to
            // offsetParamsSize + 1 + paramsSize even when it reads fewer fields than were written.
            int paramsSize = offset - offsetParamsSize - 1;
            if (paramsSize > Byte.MaxValue)
                throw new Exception(string.Format("ProtocolConfiguration.DataChannelParams2ToData, Parameters size is too large, ParamsSize={0}", paramsSize));
            ValueUtils.ByteToData((byte)paramsSize, ref data, ref offsetParamsSize);
        }

        /// <summary>
        /// The payload is only the length-prefixed hardware version string, at most 255 encoded
        /// bytes plus its length byte.
        /// </summary>
        public static void ConfigCommunicateHardVersionToData(ConfigCommunicateHardVersion config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetVersion = 0;

            StringToData(config.HardVersion, ref config.Data, ref offsetVersion);

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// The payload is only the length-prefixed software version string, read back by
        /// DataToConfigCommunicateSoftVersion.
        /// </summary>
        public static void ConfigCommunicateSoftVersionToData(ConfigCommunicateSoftVersion config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetVersion = 0;

            StringToData(config.SoftVersion, ref config.Data, ref offsetVersion);

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// The payload is only the length-prefixed OS version string, read back by
        /// DataToConfigCommunicateOsVersion.
        /// </summary>
        public static void ConfigCommunicateOsVersionToData(ConfigCommunicateOsVersion config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetVersion = 0;

            StringToData(config.OsVersion, ref config.Data, ref offsetVersion);

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// The payload is only the length-prefixed serial number string, read back by
        /// DataToConfigCommunicateSerial.
        /// </summary>
        public static void ConfigCommunicateSerialToData(ConfigCommunicateSerial config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetSerial = 0;

            StringToData(config.SerialNumber, ref config.Data, ref offsetSerial);

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// The payload is one UInt32 written with the firstHigh byte order, the same value
        /// DataToConfigDayTraffic reads with DataToUInt32.
        /// </summary>
        public static void ConfigDayTrafficToData(ConfigDayTraffic config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetTraffic = 0;

            ValueUtils.UInt32ToData(config.DayTraffic, ref config.Data, ref offsetTraffic, firstHigh);

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Payload: length-prefixed server name, then port and period as UInt16 values.
        /// DataToConfigNtpParams reads them back in this order.
        /// </summary>
        public static void ConfigNtpParamsToData(ConfigNtpParams config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetNtpParams = 0;

            StringToData(config.NtpServer, ref config.Data, ref offsetNtpParams);
            ValueUtils.UInt16ToData(config.NtpPort, ref config.Data, ref offsetNtpParams, firstHigh);
            ValueUtils.UInt16ToData(config.Period, ref config.Data, ref offsetNtpParams, firstHigh);

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Name then value, each with its own length prefix, so the reader can split the pair
        /// without any separator byte.
        /// </summary>
        public static void ConfigStringParamToData(ConfigStringParam config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetStringParamn = 0;

            StringToData(config.Name, ref config.Data, ref offsetStringParamn);
            StringToData(config.Value, ref config.Data, ref offsetStringParamn);

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Both passwords are written as length-prefixed strings in ProtocolHelper.TextEncoding.
        /// The write password comes first, and DataToConfigPasswords depends on that order.
        /// </summary>
        public static void ConfigPasswordsToData(ConfigPasswords config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetPasswords = 0;

            StringToData(config.WritePassword, ref config.Data, ref offsetPasswords);
            StringToData(config.EncryptPassword, ref config.Data, ref offsetPasswords);

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Payload: push period, a count and two-byte entries for the ordinary events, then
        /// real-time period, real-time push period, and a second count with its entries. The counts
        /// go through ProtocolHelper.LengthToData instead of a single byte, so a list may hold up
        /// to 65535 entries.
        /// </summary>
        public static void ConfigEventsParamsToData(ConfigEventsParams config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetEvents = 0;

            ProtocolHelper.PeriodToData(config.PushPeriod, ref config.Data, ref offsetEvents, firstHigh);
            int length = config.Events.Length();
            // The check runs before the cast, so a count such as 70000 throws instead of being cut
            // to 4464 (70000 - 65536) and leaving the reader out of step.
            if (length > UInt16.MaxValue)
                throw new Exception(string.Format("ProtocolConfiguration.ConfigEventsParamsToData, Count events is too large, Length={0}", length));
            ProtocolHelper.LengthToData((UInt16)length, ref config.Data, ref offsetEvents);
            for (int i = 0; i < length; i++)
            {
                // Entries carry no size prefix, so they must keep the fixed two-byte form the
                // reader takes for each entry.
                EventInfoToData(config.Events[i], ref config.Data, ref offsetEvents);
            }

            // These two periods sit between the two lists, at the same point where
            // DataToConfigEventsParams reads them.
            ProtocolHelper.PeriodToData(config.RealTimePeriod, ref config.Data, ref offsetEvents, firstHigh);
            ProtocolHelper.PeriodToData(config.RealTimePushPeriod, ref config.Data, ref offsetEvents, firstHigh);
            length = config.RealtimeEvents.Length();
            if (length > UInt16.MaxValue)
                throw new Exception(string.Format("ProtocolConfiguration.ConfigEventsParamsToData, Count realtime events is too large, Length={0}", length));
            ProtocolHelper.LengthToData((UInt16)length, ref config.Data, ref offsetEvents);
            for (int i = 0; i < length; i++)
            {
                EventInfoToData(config.RealtimeEvents[i], ref config.Data, ref offsetEvents);
            }

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Each event is two bytes: journal type cast to a byte, then event code. Only these two
        /// fields are written, even for an event object that ProtocolEvents.GetSpecificEventInfo
        /// produced during reading.
        /// </summary>
        public static void EventInfoToData(EventInfo eventInfo, ref byte[] data, ref int offset)
        {
            ValueUtils.ByteToData((byte)eventInfo.JournalType, ref data, ref offset);
            ValueUtils.ByteToData(eventInfo.EventCode, ref data, ref offset);
        }

        /// <summary>
        /// Payload: push period, a count byte, then one byte per value type.
        /// </summary>
        public static void ConfigInstantParamsToData(ConfigInstantParams config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetInstants = 0;

            ProtocolHelper.PeriodToData(config.PushPeriod, ref config.Data, ref offsetInstants, firstHigh);
            byte count = (byte)config.ValueTypes.Length();
            ValueUtils.ByteToData(count, ref config.Data, ref offsetInstants);
            for (int i = 0; i < count; i++)
            {
                // Each value type is cast to a single byte, matching the one-byte DataToEnum on
                // the reading side.
                ValueUtils.ByteToData((byte)config.ValueTypes[i], ref config.Data, ref offsetInstants);
            }

            ConfigParamsToData2(config, ref data, ref offset);
        }


        /// <summary>
        /// Payload: push period, a count byte, then each archive through
        /// ProtocolHelper.ArchiveParamsToData, whose own layout decides how many bytes each entry
        /// takes.
        /// </summary>
        public static void ConfigArchiveParamsToData(ConfigArchiveParams config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetInstants = 0;

            ProtocolHelper.PeriodToData(config.PushPeriod, ref config.Data, ref offsetInstants, firstHigh);
            byte count = (byte)config.Archives.Length();
            ValueUtils.ByteToData(count, ref config.Data, ref offsetInstants);
            for (int i = 0; i < count; i++)
            {
                ProtocolHelper.ArchiveParamsToData(config.Archives[i], ref config.Data, ref offsetInstants, firstHigh);
            }

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Payload: write time through ProtocolHelper.DateTimeToData, then the UInt16 schedule CRC,
        /// in that order.
        /// </summary>
        public static void ConfigPushScheduleToData(ConfigPushSchedule config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetPushSchedule = 0;

            ProtocolHelper.DateTimeToData(config.WriteTime, ref config.Data, ref offsetPushSchedule, firstHigh);
            ValueUtils.UInt16ToData(config.ScheduleCrc, ref config.Data, ref offsetPushSchedule, firstHigh);

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Same payload as the push schedule, with the one-byte tariff count in front.
        /// </summary>
        public static void ConfigTariffScheduleToData(ConfigTariffSchedule config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetTariffSchedule = 0;

            ValueUtils.ByteToData(config.TariffCount, ref config.Data, ref offsetTariffSchedule);
            ProtocolHelper.DateTimeToData(config.WriteTime, ref config.Data, ref offsetTariffSchedule, firstHigh);
            ValueUtils.UInt16ToData(config.ScheduleCrc, ref config.Data, ref offsetTariffSchedule, firstHigh);

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Payload size is either 1 byte, or 9 bytes: Shift plus two 4-byte rules.
        /// </summary>
        public static void ConfigSummerTimeToData(ConfigSummerTime config, ref byte[] data, ref int offset)
        {
            config.Data = null;
            int offsetSummerTime = 0;

            // When Shift is 0, only this byte is written and the two DST rules are left out;
            // DataToConfigSummerTime stops after it in the same way.
            ValueUtils.ByteToData(config.Shift, ref config.Data, ref offsetSummerTime);
            // Shift is a byte, so > 0 is the exact opposite of the reader's Shift == 0 test, and
            // both sides agree for every value.
            if (config.Shift > 0)
            {
                DstParamsToData(config.DstOn, ref config.Data, ref offsetSummerTime);
                DstParamsToData(config.DstOff, ref config.Data, ref offsetSummerTime);
            }

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Four bytes in this order: month, the packed day byte from DayParamsToData, hour, minute.
        /// </summary>
        public static void DstParamsToData(DstParams dstParams, ref byte[] data, ref int offset)
        {
            ValueUtils.ByteToData(dstParams.Month, ref data, ref offset);
            DayParamsToData(dstParams.DayParams, ref data, ref offset);
            ValueUtils.ByteToData(dstParams.Hour, ref data, ref offset);
            ValueUtils.ByteToData(dstParams.Minute, ref data, ref offset);
        }

        /// <summary>
        /// Packs the day rule into one byte. With bit 7 set, bits 0-6 hold the day of month. With
        /// bit 7 clear, bits 0-3 hold the week number and bits 4-6 the day of week.
        /// </summary>
        public static void DayParamsToData(DayParams dayParams, ref byte[] data, ref int offset)
        {
            int value = 0;
            if (dayParams.DayType == DayType.DayOfMonth)
            {
                // Example: DayOfMonth 15 gives 0x80 | 0x0F = 0x8F. The seven-bit mask keeps an
                // oversized value from reaching the flag bit; 200 would be stored as 72.
                value = (0x80) | (dayParams.DayOfMonth & 0x7F);
            }
            else
            {
                // Any DayType other than DayOfMonth takes this branch. Example: Week 2, DayOfWeek
                // 3 gives 0x02 | (3 << 4) = 0x32. Bit 7 stays 0 here because the day of week is
                // masked to three bits before the shift.
                value = (dayParams.Week & 0x0F) | ((dayParams.DayOfWeek & 0x07) << 4);
            }
            ValueUtils.ByteToData((byte)value, ref data, ref offset);
        }

        /// <summary>
        /// Timezone is a signed 16-bit value, so negative values keep their sign; the reader uses
        /// DataToInt16 with the same firstHigh.
        /// </summary>
        public static void ConfigTimezoneToData(ConfigTimezone config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetTimezone = 0;

            ValueUtils.Int16ToData(config.Timezone, ref config.Data, ref offsetTimezone, firstHigh);

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Field order: meter type and protocol bytes, UInt32 address, password and port name
        /// strings, UInt32 baud rate, parity byte, data bits byte, stop bits byte.
        /// DataToConfigMeterParams reads each enum back as one byte, matching the casts here.
        /// </summary>
        public static void ConfigMeterParamsToData(ConfigMeterParams config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetMeterParams = 0;

            ValueUtils.ByteToData((byte)config.MeterType, ref config.Data, ref offsetMeterParams);
            ValueUtils.ByteToData((byte)config.MeterProtocol, ref config.Data, ref offsetMeterParams);
            ValueUtils.UInt32ToData(config.MeterAddress, ref config.Data, ref offsetMeterParams, firstHigh);
            StringToData(config.Password, ref config.Data, ref offsetMeterParams);
            StringToData(config.PortName, ref config.Data, ref offsetMeterParams);
            ValueUtils.UInt32ToData(config.PortBaud, ref config.Data, ref offsetMeterParams, firstHigh);
            ValueUtils.ByteToData((byte)config.PortParity, ref config.Data, ref offsetMeterParams);
            ValueUtils.ByteToData(config.PortDataBits, ref config.Data, ref offsetMeterParams);
            ValueUtils.ByteToData((byte)config.PortStopBits, ref config.Data, ref offsetMeterParams);

            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Unlike DataChannels2, the single main channel is written with no count in front of it,
        /// followed by a count byte and the reserve channels. These records have no size prefix, so
        /// a reader must know every field to stay in step.
        /// </summary>
        public static void ConfigDataChannelsToData(ConfigDataChannels config, ref byte[] data, ref int offset, bool firstHigh)
        {
            config.Data = null;
            int offsetChannels = 0;

            DataChannelParamsToData(config.MainChannel, ref config.Data, ref offsetChannels, firstHigh);
            byte count = (byte)config.ReserveChannels.Length();
            ValueUtils.ByteToData(count, ref config.Data, ref offsetChannels);
            for (int i = 0; i < count; i++)
            {
                DataChannelParamsToData(config.ReserveChannels[i], ref config.Data, ref offsetChannels, firstHigh);
            }
            ConfigParamsToData2(config, ref data, ref offset);
        }

        /// <summary>
        /// Layout: length-prefixed APN and address, UInt16 port, then the meter-state period
        /// through ProtocolHelper.PeriodToData. No size byte surrounds it.
        /// </summary>
        public static void DataChannelParamsToData(DataChannelParams dataChannel, ref byte[] data, ref int offset, bool firstHigh)
        {
            StringToData(dataChannel.Apn, ref data, ref offset);
            StringToData(dataChannel.Address, ref data, ref offset);
            ValueUtils.UInt16ToData(dataChannel.Port, ref data, ref offset, firstHigh);
            ProtocolHelper.PeriodToData(dataChannel.MeterStatePeriod, ref data, ref offset, firstHigh);
        }

        /// <summary>
        /// Reads one framed record: meter number byte, one-byte ConfigType, payload length through
        /// ProtocolHelper.DataToLength, then that many bytes copied into the new object's Data. It
        /// returns false at the first step that fails, and only then tries to turn the generic
        /// object into a specific one.
        /// </summary>
        public static bool DataToConfigParams(byte[] data, ref int offset, bool firstHigh, out ConfigParams configParams)
        {
            configParams = new ConfigParams();

            if (!ValueUtils.DataToByte(data, ref offset, out configParams.MeterNumber))
                return false;
            // ConfigType takes one byte, matching the (byte) cast in ConfigParamsToData2.
            if (!ValueUtils.DataToEnum<ConfigType>(data, ref offset, 1, out configParams.ConfigType))
                return false;
            UInt16 dataLength;
            if (!ProtocolHelper.DataToLength(data, ref offset, out dataLength))
                return false;
            // The payload is copied before it is parsed, so the caller's offset moves past the
            // whole record by the declared length, whatever the specific parser consumes. Payload
            // bytes the parser does not read cannot shift the next record.
            if (!ValueUtils.DataToArray(data, ref offset, ref configParams.Data, 0, dataLength))
                return false;
            // The same variable is both the input and the out target. The argument is evaluated
            // first, and GetSpecificConfig keeps the original reference in its own parameter, so
            // the header values are still available when it copies them.
            if (!GetSpecificConfig(configParams, firstHigh, out configParams))
                return false;

            return true;
        }

        /// <summary>
        /// Parses configParams.Data into the concrete type named by ConfigType and returns it
        /// through specificConfig. A ConfigType not listed in the switch leaves specificConfig as
        /// the generic object with raw Data and still returns true. On a parse failure it returns
        /// false, and specificConfig is still the generic object.
        /// </summary>
        public static bool GetSpecificConfig(ConfigParams configParams, bool firstHigh, out ConfigParams specificConfig)
        {
            specificConfig = configParams;

            // Each case parses from the start of the copied payload; the outer stream's offset
            // plays no part here.
            int configOffset = 0;
            switch (configParams.ConfigType)
            {
                case ConfigType.DataChannels:
                    ConfigDataChannels configDataChannels;
                    if (!DataToConfigDataChannels(configParams.Data, ref configOffset, firstHigh, out configDataChannels))
                        return false;
                    specificConfig = configDataChannels;
                    break;
                case ConfigType.MeterParams:
                    ConfigMeterParams configMeterParams;
                    if (!DataToConfigMeterParams(configParams.Data, ref configOffset, firstHigh, out configMeterParams))
                        return false;
                    specificConfig = configMeterParams;
                    break;
                case ConfigType.Timezone:
                    ConfigTimezone configTimezone;
                    if (!DataToConfigTimezone(configParams.Data, ref configOffset, firstHigh, out configTimezone))
                        return false;
                    specificConfig = configTimezone;
                    break;
                case ConfigType.SummerTime:
                    ConfigSummerTime configSummerTime;
                    // The summer time, passwords and string parameter readers take no firstHigh
                    // because their fields are bytes and strings only.
                    if (!DataToConfigSummerTime(configParams.Data, ref configOffset, out configSummerTime))
                        return false;
                    specificConfig = configSummerTime;
                    break;
                case ConfigType.TariffSchedule:
                    ConfigTariffSchedule configTariffSchedule;
                    if (!DataToConfigTariffSchedule(configParams.Data, ref configOffset, firstHigh, out configTariffSchedule))
                        return false;
                    specificConfig = configTariffSchedule;
                    break;
                case ConfigType.PushSchedule:
                    ConfigPushSchedule configPushSchedule;
                    if (!DataToConfigPushSchedule(configParams.Data, ref configOffset, firstHigh, out configPushSchedule))
                        return false;
                    specificConfig = configPushSchedule;
                    break;
                case ConfigType.ArchiveParams:
                    ConfigArchiveParams configArchiveParams;
                    if (!DataToConfigArchiveParams(configParams.Data, ref configOffset, firstHigh, out configArchiveParams))
                        return false;
                    specificConfig = configArchiveParams;
                    break;
                case ConfigType.InstantParams:
                    ConfigInstantParams configInstantParams;
                    if (!DataToConfigInstantParams(configParams.Data, ref configOffset, firstHigh, out configInstantParams))
                        return false;
                    specificConfig = configInstantParams;
                    break;
                case ConfigType.EventsParams:
                    ConfigEventsParams configEventsParams;
                    if (!DataToConfigEventsParams(configParams.Data, ref configOffset, firstHigh, out configEventsParams))
                        return false;
                    specificConfig = configEventsParams;
                    break;
                case ConfigType.Passwords:
                    ConfigPasswords configPasswords;
                    if (!DataToConfigPasswords(configParams.Data, ref configOffset, out configPasswords))
                        return false;
                    specificConfig = configPasswords;
                    break;
                case ConfigType.StringParam:
                    ConfigStringParam configStringParam;
                    if (!DataToConfigStringParam(configParams.Data, ref configOffset, out configStringParam))
                        return false;
                    specificConfig = configStringParam;
                    break;
                case ConfigType.NtpParams:
                    ConfigNtpParams configNtpParams;
                    if (!DataToConfigNtpParams(configParams.Data, ref configOffset, firstHigh, out configNtpParams))
                        return false;
                    specificConfig = configNtpParams;
                    break;
                case ConfigType.DayTraffic:
                    ConfigDayTraffic configDayTraffic;
                    if (!DataToConfigDayTraffic(configParams.Data, ref configOffset, firstHigh, out configDayTraffic))
                        return false;
                    specificConfig = configDayTraffic;
                    break;
                case ConfigType.CommunicateSerial:
                    ConfigCommunicateSerial configCommunicateSerial;
                    if (!DataToConfigCommunicateSerial(configParams.Data, ref configOffset, firstHigh, out configCommunicateSerial))
                        return false;
                    specificConfig = configCommunicateSerial;
                    break;
                case ConfigType.CommunicateOsVersion:
                    ConfigCommunicateOsVersion configCommunicateOsVersion;
                    if (!DataToConfigCommunicateOsVersion(configParams.Data, ref configOffset, firstHigh, out configCommunicateOsVersion))
                        return false;
                    specificConfig = configCommunicateOsVersion;
                    break;
                case ConfigType.CommunicateSoftVersion:
                    ConfigCommunicateSoftVersion configCommunicateSoftVersion;
                    if (!DataToConfigCommunicateSoftVersion(configParams.Data, ref configOffset, firstHigh, out configCommunicateSoftVersion))
                        return false;
                    specificConfig = configCommunicateSoftVersion;
                    break;
                case ConfigType.CommunicateHardVersion:
                    ConfigCommunicateHardVersion configCommunicateHardVersion;
                    if (!DataToConfigCommunicateHardVersion(configParams.Data, ref configOffset, firstHigh, out configCommunicateHardVersion))
                        return false;
                    specificConfig = configCommunicateHardVersion;
                    break;
                case ConfigType.DataChannels2:
                    ConfigDataChannels2 configDataChannels2;
                    if (!DataToConfigDataChannels2(configParams.Data, ref configOffset, firstHigh, out configDataChannels2))
                        return false;
                    specificConfig = configDataChannels2;
                    break;
                case ConfigType.GsmChannels:
                    ConfigGsmChannels configGsmChannels;
                    if (!DataToConfigGsmChannels(configParams.Data, ref configOffset, firstHigh, out configGsmChannels))
                        return false;
                    specificConfig = configGsmChannels;
                    break;
                case ConfigType.DirectChannels:
                    ConfigDirectChannels configDirectChannels;
                    if (!DataToConfigDirectChannels(configParams.Data, ref configOffset, firstHigh, out configDirectChannels))
                        return false;
                    specificConfig = configDirectChannels;
                    break;
            }

            // The per-kind readers build fresh objects from the payload alone, so the header's
            // meter number is copied over here. This method copies no other header field and does
            // not copy Data.
            specificConfig.MeterNumber = configParams.MeterNumber;

            return true;
        }

        /// <summary>
        /// Mirror of ConfigDirectChannelsToData: a count byte, then that many size-prefixed
        /// records. The array is sized from the count before any record is read, so after a failure
        /// it holds the records read so far and unfilled entries after the one that failed.
        /// </summary>
        public static bool DataToConfigDirectChannels(byte[] data, ref int offset, bool firstHigh, out ConfigDirectChannels config)
        {
            config = new ConfigDirectChannels();

            byte channelsCount;
            if (!ValueUtils.DataToByte(data, ref offset, out channelsCount))
                return false;
            config.Channels = new DirectChannel[channelsCount];
            for (int i = 0; i < channelsCount; i++)
            {
                if (!DataToDirectChannel(data, ref offset, firstHigh, out config.Channels[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads [size][fields], then sets offset to the record end given by the size byte, not to
        /// where the fields stopped.
        /// </summary>
        public static bool DataToDirectChannel(byte[] data, ref int offset, bool firstHigh, out DirectChannel directChannel)
        {
            directChannel = new DirectChannel();
            int offsetParamsSize = offset;

            byte paramsSize;
            if (!ValueUtils.DataToByte(data, ref offset, out paramsSize))
                return false;
            if (!ValueUtils.DataToByte(data, ref offset, out directChannel.ChannelNumber))
                return false;
            if (!DataToString(data, ref offset, out directChannel.Address))
                return false;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out directChannel.TcpPort))
                return false;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out directChannel.ConnectTimeout))
                return false;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out directChannel.IdleTimeout))
                return false;
            if (!ValueUtils.DataToByte(data, ref offset, out directChannel.SerialPortNumber))
                return false;

            // Example: size byte at 40 with paramsSize 15 gives an end of 56. If the known fields
            // stop at 53, the remaining 3 bytes are skipped. If they ran past 56, the size byte
            // disagrees with the content and an exception is thrown, unlike the other failures
            // here, which return false.
            int calcEndOffset = offsetParamsSize + 1 + paramsSize;
            if (offset > calcEndOffset)
                throw new Exception(string.Format("ProtocolConfiguration.DataToDirectChannel, Incorrect parameters size, ParamsSize={0}", paramsSize));
            offset = calcEndOffset;

            return true;
        }

        /// <summary>
        /// A count byte, then size-prefixed GSM records read by DataToGsmChannel. A false from any
        /// record ends the list and the whole config.
        /// </summary>
        public static bool DataToConfigGsmChannels(byte[] data, ref int offset, bool firstHigh, out ConfigGsmChannels config)
        {
            config = new ConfigGsmChannels();

            byte channelsCount;
            if (!ValueUtils.DataToByte(data, ref offset, out channelsCount))
                return false;
            config.Channels = new GsmChannel[channelsCount];
            for (int i = 0; i < channelsCount; i++)
            {
                if (!DataToGsmChannel(data, ref offset, firstHigh, out config.Channels[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads fields in the order GsmChannelToData writes them, with each enum taken from one
        /// byte.
        /// </summary>
        public static bool DataToGsmChannel(byte[] data, ref int offset, bool firstHigh, out GsmChannel gsmChannel)
        {
            gsmChannel = new GsmChannel();
            int offsetParamsSize = offset;

            byte paramsSize;
            if (!ValueUtils.DataToByte(data, ref offset, out paramsSize))
                return false;
            if (!ValueUtils.DataToEnum(data, ref offset, 1, out gsmChannel.ChannelType))
                return false;
            if (!ValueUtils.DataToEnum(data, ref offset, 1, out gsmChannel.ChannelKind))
                return false;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out gsmChannel.ReturnToMainTimeout))
                return false;
            if (!DataToString(data, ref offset, out gsmChannel.Apn))
                return false;
            if (!DataToString(data, ref offset, out gsmChannel.ApnUser))
                return false;
            if (!DataToString(data, ref offset, out gsmChannel.ApnPassword))
                return false;
            if (!DataToString(data, ref offset, out gsmChannel.PinCode))
                return false;
            if (!DataToString(data, ref offset, out gsmChannel.NtpServer))
                return false;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out gsmChannel.NtpPort))
                return false;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out gsmChannel.NtpPeriod))
                return false;

            // Skips trailing bytes the size byte declares beyond the fields read, and throws when
            // the fields overran it.
            int calcEndOffset = offsetParamsSize + 1 + paramsSize;
            if (offset > calcEndOffset)
                throw new Exception(string.Format("ProtocolConfiguration.DataToGsmChannel, Incorrect parameters size, ParamsSize={0}", paramsSize));
            offset = calcEndOffset;

            return true;
        }

        /// <summary>
        /// Two lists in the writer's order: main count and records, then reserve count and records.
        /// Both arrays are sized from their count byte, so each holds at most 255 channels.
        /// </summary>
        public static bool DataToConfigDataChannels2(byte[] data, ref int offset, bool firstHigh, out ConfigDataChannels2 config)
        {
            config = new ConfigDataChannels2();

            byte channelsCount;
            if (!ValueUtils.DataToByte(data, ref offset, out channelsCount))
                return false;
            config.MainChannels = new DataChannelParams2[channelsCount];
            for (int i = 0; i < channelsCount; i++)
            {
                if (!DataToDataChannelParams2(data, ref offset, firstHigh, out config.MainChannels[i]))
                    return false;
            }
            if (!ValueUtils.DataToByte(data, ref offset, out channelsCount))
                return false;
            config.ReserveChannels = new DataChannelParams2[channelsCount];
            for (int i = 0; i < channelsCount; i++)
            {
                if (!DataToDataChannelParams2(data, ref offset, firstHigh, out config.ReserveChannels[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Same size-prefix handling as DataToDirectChannel, so a record longer than the fields
        /// listed here is stepped over as a whole.
        /// </summary>
        public static bool DataToDataChannelParams2(byte[] data, ref int offset, bool firstHigh, out DataChannelParams2 dataChannel)
        {
            dataChannel = new DataChannelParams2();
            int offsetParamsSize = offset;

            byte paramsSize;
            if (!ValueUtils.DataToByte(data, ref offset, out paramsSize))
                return false;
            if (!ValueUtils.DataToEnum(data, ref offset, 1, out dataChannel.Protocol))
                return false;
            if (!DataToString(data, ref offset, out dataChannel.Address))
                return false;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out dataChannel.Port))
                return false;
            if (!ProtocolHelper.DataToPeriod(data, ref offset, firstHigh, out dataChannel.MeterStatePeriod))
                return false;
            if (!ValueUtils.DataToEnum(data, ref offset, 1, out dataChannel.Settings))
                return false;
            if (!ValueUtils.DataToByte(data, ref offset, out dataChannel.AckTimeout))
                return false;
            if (!ValueUtils.DataToByte(data, ref offset, out dataChannel.AckTryCount))
                return false;

            int calcEndOffset = offsetParamsSize + 1 + paramsSize;
            if (offset > calcEndOffset)
                throw new Exception(string.Format("ProtocolConfiguration.DataToDataChannelParams2, Incorrect parameters size, ParamsSize={0}", paramsSize));
            offset = calcEndOffset;

            return true;
        }

        /// <summary>
        /// The payload is one length-prefixed string, read with DataToString.
        /// </summary>
        public static bool DataToConfigCommunicateHardVersion(byte[] data, ref int offset, bool firstHigh, out ConfigCommunicateHardVersion config)
        {
            config = new ConfigCommunicateHardVersion();

            if (!DataToString(data, ref offset, out config.HardVersion))
                return false;

            return true;
        }

        public static bool DataToConfigCommunicateSoftVersion(byte[] data, ref int offset, bool firstHigh, out ConfigCommunicateSoftVersion config)
        {
            config = new ConfigCommunicateSoftVersion();

            if (!DataToString(data, ref offset, out config.SoftVersion))
                return false;

            return true;
        }

        public static bool DataToConfigCommunicateOsVersion(byte[] data, ref int offset, bool firstHigh, out ConfigCommunicateOsVersion config)
        {
            config = new ConfigCommunicateOsVersion();

            if (!DataToString(data, ref offset, out config.OsVersion))
                return false;

            return true;
        }

        /// <summary>
        /// Reads the single length-prefixed serial number string written by
        /// ConfigCommunicateSerialToData.
        /// </summary>
        public static bool DataToConfigCommunicateSerial(byte[] data, ref int offset, bool firstHigh, out ConfigCommunicateSerial config)
        {
            config = new ConfigCommunicateSerial();
            if (!DataToString(data, ref offset, out config.SerialNumber))
                return false;
            return true;
        }

        /// <summary>
        /// Reads the UInt32 written by ConfigDayTrafficToData, with the same firstHigh byte order.
        /// </summary>
        public static bool DataToConfigDayTraffic(byte[] data, ref int offset, bool firstHigh, out ConfigDayTraffic config)
        {
            config = new ConfigDayTraffic();
            if (!ValueUtils.DataToUInt32(data, ref offset, firstHigh, out config.DayTraffic))
                return false;
            return true;
        }

        /// <summary>
        /// Reads server string, port and period in the writer's order; a short buffer makes a later
        /// step return false.
        /// </summary>
        public static bool DataToConfigNtpParams(byte[] data, ref int offset, bool firstHigh, out ConfigNtpParams config)
        {
            config = new ConfigNtpParams();

            if (!DataToString(data, ref offset, out config.NtpServer))
                return false;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out config.NtpPort))
                return false;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out config.Period))
                return false;

            return true;
        }

        /// <summary>
        /// Name first, then value, each preceded by its own length byte.
        /// </summary>
        public static bool DataToConfigStringParam(byte[] data, ref int offset, out ConfigStringParam config)
        {
            config = new ConfigStringParam();

            if (!DataToString(data, ref offset, out config.Name))
                return false;
            if (!DataToString(data, ref offset, out config.Value))
                return false;

            return true;
        }

        /// <summary>
        /// Write password first, then encrypt password, as ConfigPasswordsToData emits them.
        /// </summary>
        public static bool DataToConfigPasswords(byte[] data, ref int offset, out ConfigPasswords config)
        {
            config = new ConfigPasswords();

            if (!DataToString(data, ref offset, out config.WritePassword))
                return false;
            if (!DataToString(data, ref offset, out config.EncryptPassword))
                return false;

            return true;
        }

        /// <summary>
        /// Each event is read as journal type and code, then passed to
        /// ProtocolEvents.GetSpecificEventInfo. That call may return a different EventInfo object,
        /// and its result is what is stored. A false from it fails the whole config.
        /// </summary>
        public static bool DataToConfigEventsParams(byte[] data, ref int offset, bool firstHigh, out ConfigEventsParams config)
        {
            config = new ConfigEventsParams();

            if (!ProtocolHelper.DataToPeriod(data, ref offset, firstHigh, out config.PushPeriod))
                return false;
            UInt16 count;
            // The count is read through DataToLength, matching LengthToData on the writer side,
            // not a single byte.
            if (!ProtocolHelper.DataToLength(data, ref offset, out count))
                return false;
            config.Events = new EventInfo[count];
            for (int i = 0; i < count; i++)
            {
                var eventInfo = new EventInfo();
                if (!ValueUtils.DataToEnum(data, ref offset, 1, out eventInfo.JournalType))
                    return false;
                if (!ValueUtils.DataToByte(data, ref offset, out eventInfo.EventCode))
                    return false;
                if (!ProtocolEvents.GetSpecificEventInfo(eventInfo, out eventInfo))
                    return false;

                config.Events[i] = eventInfo;
            }

            // The two real-time periods come after the whole first list, so the first count must
            // be right for them to be read from the correct place.
            if (!ProtocolHelper.DataToPeriod(data, ref offset, firstHigh, out config.RealTimePeriod))
                return false;
            if (!ProtocolHelper.DataToPeriod(data, ref offset, firstHigh, out config.RealTimePushPeriod))
                return false;
            if (!ProtocolHelper.DataToLength(data, ref offset, out count))
                return false;
            config.RealtimeEvents = new EventInfo[count];
            for (int i = 0; i < count; i++)
            {
                var eventInfo = new EventInfo();
                if (!ValueUtils.DataToEnum(data, ref offset, 1, out eventInfo.JournalType))
                    return false;
                if (!ValueUtils.DataToByte(data, ref offset, out eventInfo.EventCode))
                    return false;
                if (!ProtocolEvents.GetSpecificEventInfo(eventInfo, out eventInfo))
                    return false;

                config.RealtimeEvents[i] = eventInfo;
            }

            return true;
        }

        /// <summary>
        /// Payload: push period, a count byte, then one single-byte enum per entry.
        /// </summary>
        public static bool DataToConfigInstantParams(byte[] data, ref int offset, bool firstHigh, out ConfigInstantParams config)
        {
            config = new ConfigInstantParams();

            if (!ProtocolHelper.DataToPeriod(data, ref offset, firstHigh, out config.PushPeriod))
                return false;
            byte count;
            if (!ValueUtils.DataToByte(data, ref offset, out count))
                return false;
            // Sized from the count byte, so at most 255 value types.
            config.ValueTypes = new ValueType[count];
            for (int i = 0; i < count; i++)
            {
                if (!ValueUtils.DataToEnum(data, ref offset, 1, out config.ValueTypes[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Push period, count byte, then each entry through ProtocolHelper.DataToArchiveParams,
        /// which decides how far each one advances offset.
        /// </summary>
        public static bool DataToConfigArchiveParams(byte[] data, ref int offset, bool firstHigh, out ConfigArchiveParams config)
        {
            config = new ConfigArchiveParams();

            if (!ProtocolHelper.DataToPeriod(data, ref offset, firstHigh, out config.PushPeriod))
                return false;
            byte count;
            if (!ValueUtils.DataToByte(data, ref offset, out count))
                return false;
            config.Archives = new ArchiveParams[count];
            for (int i = 0; i < count; i++)
            {
                if (!ProtocolHelper.DataToArchiveParams(data, ref offset, firstHigh, out config.Archives[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads write time then schedule CRC, both with firstHigh, in the push schedule writer's
        /// order.
        /// </summary>
        public static bool DataToConfigPushSchedule(byte[] data, ref int offset, bool firstHigh, out ConfigPushSchedule config)
        {
            config = new ConfigPushSchedule();

            if (!ProtocolHelper.DataToDateTime(data, ref offset, firstHigh, out config.WriteTime))
                return false;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out config.ScheduleCrc))
                return false;

            return true;
        }

        /// <summary>
        /// Tariff count byte first, then the same write time and CRC pair as the push schedule.
        /// </summary>
        public static bool DataToConfigTariffSchedule(byte[] data, ref int offset, bool firstHigh, out ConfigTariffSchedule config)
        {
            config = new ConfigTariffSchedule();

            if (!ValueUtils.DataToByte(data, ref offset, out config.TariffCount))
                return false;
            if (!ProtocolHelper.DataToDateTime(data, ref offset, firstHigh, out config.WriteTime))
                return false;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out config.ScheduleCrc))
                return false;

            return true;
        }

        /// <summary>
        /// Reads Shift, then both DST rules unless Shift is 0 (summer time off).
        /// </summary>
        public static bool DataToConfigSummerTime(byte[] data, ref int offset, out ConfigSummerTime config)
        {
            // When Shift is 0 the method returns right after it, so DstOn and DstOff keep whatever
            // the ConfigSummerTime constructor gives them.
            config = new ConfigSummerTime();

            if (!ValueUtils.DataToByte(data, ref offset, out config.Shift))
                return false;
            if (config.Shift == 0)
                return true;
            if (!DataToDstParams(data, ref offset, out config.DstOn))
                return false;
            if (!DataToDstParams(data, ref offset, out config.DstOff))
                return false;

            return true;
        }

        /// <summary>
        /// Reads the four bytes in DstParamsToData's order: month, packed day byte, hour, minute.
        /// </summary>
        public static bool DataToDstParams(byte[] data, ref int offset, out DstParams dstParams)
        {
            dstParams = new DstParams();

            if (!ValueUtils.DataToByte(data, ref offset, out dstParams.Month))
                return false;
            if (!DataToDayParams(data, ref offset, out dstParams.DayParams))
                return false;
            if (!ValueUtils.DataToByte(data, ref offset, out dstParams.Hour))
                return false;
            if (!ValueUtils.DataToByte(data, ref offset, out dstParams.Minute))
                return false;

            return true;
        }

        /// <summary>
        /// Reverses DayParamsToData. Example: 0x8F has bit 7 set and gives DayOfMonth 15; 0x32
        /// gives Week 2 and DayOfWeek 3. In the week branch DayOfMonth keeps its default, and in
        /// the month branch Week and DayOfWeek do.
        /// </summary>
        public static bool DataToDayParams(byte[] data, ref int offset, out DayParams dayParams)
        {
            dayParams = new DayParams();

            byte value;
            if (!ValueUtils.DataToByte(data, ref offset, out value))
                return false;
            if ((value & 0x80) != 0)
            {
                dayParams.DayType = DayType.DayOfMonth;
                dayParams.DayOfMonth = (byte)(value & 0x7F);
            }
            else
            {
                dayParams.DayType = DayType.DayOfWeek;
                dayParams.Week = (byte)(value & 0x0F);
                dayParams.DayOfWeek = (byte)((value >> 4) & 0x07);
            }

            return true;
        }

        /// <summary>
        /// Reads the signed 16-bit timezone with the firstHigh byte order used when writing.
        /// </summary>
        public static bool DataToConfigTimezone(byte[] data, ref int offset, bool firstHigh, out ConfigTimezone config)
        {
            config = new ConfigTimezone();

            if (!ValueUtils.DataToInt16(data, ref offset, firstHigh, out config.Timezone))
                return false;

            return true;
        }

        /// <summary>
        /// Reads the meter fields in ConfigMeterParamsToData's order, with each enum taken from one
        /// byte.
        /// </summary>
        public static bool DataToConfigMeterParams(byte[] data, ref int offset, bool firstHigh, out ConfigMeterParams config)
        {
            config = new ConfigMeterParams();

            if (!ValueUtils.DataToEnum(data, ref offset, 1, out config.MeterType))
                return false;
            if (!ValueUtils.DataToEnum(data, ref offset, 1, out config.MeterProtocol))
                return false;
            if (!ValueUtils.DataToUInt32(data, ref offset, firstHigh, out config.MeterAddress))
                return false;
            if (!DataToString(data, ref offset, out config.Password))
                return false;
            if (!DataToString(data, ref offset, out config.PortName))
                return false;
            if (!ValueUtils.DataToUInt32(data, ref offset, firstHigh, out config.PortBaud))
                return false;
            if (!ValueUtils.DataToEnum(data, ref offset, 1, out config.PortParity))
                return false;
            if (!ValueUtils.DataToByte(data, ref offset, out config.PortDataBits))
                return false;
            if (!ValueUtils.DataToEnum(data, ref offset, 1, out config.PortStopBits))
                return false;

            return true;
        }

        /// <summary>
        /// Reads the single main channel with no count, then a count byte and that many reserve
        /// channels.
        /// </summary>
        public static bool DataToConfigDataChannels(byte[] data, ref int offset, bool firstHigh, out ConfigDataChannels config)
        {
            config = new ConfigDataChannels();

            if (!DataToDataChannelParams(data, ref offset, firstHigh, out config.MainChannel))
                return false;
            byte count;
            if (!ValueUtils.DataToByte(data, ref offset, out count))
                return false;
            config.ReserveChannels = new DataChannelParams[count];
            for (int i = 0; i < count; i++)
            {
                if (!DataToDataChannelParams(data, ref offset, firstHigh, out config.ReserveChannels[i]))
                    return false;
            }

            return true;
        }


        /// <summary>
        /// No size prefix, so these four reads must match DataChannelParamsToData exactly or every
        /// later field is misread.
        /// </summary>
        public static bool DataToDataChannelParams(byte[] data, ref int offset, bool firstHigh, out DataChannelParams dataChannel)
        {
            dataChannel = new DataChannelParams();

            if (!DataToString(data, ref offset, out dataChannel.Apn))
                return false;
            if (!DataToString(data, ref offset, out dataChannel.Address))
                return false;
            if (!ValueUtils.DataToUInt16(data, ref offset, firstHigh, out dataChannel.Port))
                return false;
            if (!ProtocolHelper.DataToPeriod(data, ref offset, firstHigh, out dataChannel.MeterStatePeriod))
                return false;

            return true;
        }

        #endregion

        #region Private
        /// <summary>
        /// Writes a string as one length byte followed by its bytes in ProtocolHelper.TextEncoding.
        /// The length is the encoded byte count, not the character count, so with a multi-byte
        /// encoding fewer than 255 characters can already exceed the limit. A null value gets
        /// length 0.
        /// </summary>
        private static void StringToData(string value, ref byte[] data, ref int offset)
        {
            int len = 0;
            if (value != null)
                len = ProtocolHelper.TextEncoding.GetByteCount(value);
            // A size over 255 cannot fit in the prefix and throws before any byte of this string
            // is written.
            if (len > Byte.MaxValue)
                throw new Exception(string.Format("ProtocolConfiguration.StringToData, String size is too large, Size={0}", len));
            ValueUtils.ByteToData((byte)len, ref data, ref offset);
            ValueUtils.StringToData(value, ref data, ref offset, ProtocolHelper.TextEncoding);
        }

        /// <summary>
        /// Reads the length byte, then that many bytes decoded with ProtocolHelper.TextEncoding.
        /// value starts as string.Empty, so it is set even when the length byte cannot be read.
        /// </summary>
        private static bool DataToString(byte[] data, ref int offset, out string value)
        {
            value = string.Empty;
            byte len;
            if (!ValueUtils.DataToByte(data, ref offset, out len))
                return false;
            if (!ValueUtils.DataToString(data, ref offset, len, ProtocolHelper.TextEncoding, out value))
                return false;

            return true;
        }

        /// <summary>
        /// Frames a payload already built in config.Data: meter number byte, ConfigType byte,
        /// length through ProtocolHelper.LengthToData, then the payload bytes. This is the layout
        /// DataToConfigParams reads. Each writer above must fill config.Data before it calls this
        /// method.
        /// </summary>
        private static void ConfigParamsToData2(ConfigParams config, ref byte[] data, ref int offset)
        {
            ValueUtils.ByteToData(config.MeterNumber, ref data, ref offset);
            ValueUtils.ByteToData((byte)config.ConfigType, ref data, ref offset);
            int len = config.Data.Length();
            // A payload over 65535 bytes cannot be described by the UInt16 length and throws. By
            // then the meter number and type bytes have already been written and offset has moved
            // past them.
            if (len > UInt16.MaxValue)
                throw new Exception(string.Format("ProtocolConfiguration.ConfigParamsToData2, Data is too large, Length={0}", len));
            ProtocolHelper.LengthToData((UInt16)len, ref data, ref offset);
            ValueUtils.ArrayToData(config.Data, 0, ref data, ref offset, len);
        }

        #endregion
    }
}
