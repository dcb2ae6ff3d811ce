/*
 * Rebuilds a ConfigurationModel from a flat array of protocol records, reversing what Serialize
 * writes. Records whose meter number equals CommonMeterNumber describe the device. The OS version
 * record among them is read first, because it picks the modem and the Features set. Those features
 * then limit how GSM, data and direct channels are read in one pass over the common records.
 * Records with a positive meter number are grouped into one MeterParams per meter, and
 * AsPasswordString turns a meter password into either plain text or hex that AsHexString can turn
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Syretec.LpWan.Configurator.Domain;
using Syretec.Mercury.LpWan.Protocol;
using ValueType = Syretec.Mercury.LpWan.Protocol.ValueType;

namespace Syretec.LpWan.Configurator.Services
{
    public partial class ProtocolParamsSerializer : IProtocolParamsSerializer
    {        
        /// <summary>
        /// A null array returns only the defaults set just below: an empty meter list, null
        /// CommonParams and the default module info. In that case Features, GsmChannels and the
        /// channel fields stay unset.
        /// </summary>
        public ConfigurationModel Deserialize(ConfigParams[] configParams)
        {
            // These module defaults hold when no OS version record says otherwise; the OS version
            // handling below overwrites them.
            ConfigurationModel configuration = new ConfigurationModel()
            {
                MetersParams = new List<MeterParams>(),
                CommonParams = null,
                DeviceInfo = new DeviceInfo()
                {
                    ModuleCompany = "Quectel_Ltd",
                    ModuleName = "Quectel_BC66",
                    Modem = Modems.BC66
                }
            };

            if (configParams == null)
                return configuration;

            // The result is a List so that Find can be used for the OS version lookup and the loop
            // below can reuse the same records.
            var commonParams = configParams.Where(config => config.MeterNumber == CommonMeterNumber).ToList();

            // The default feature set must be settled before the loop. The GSM, data channel and
            // direct channel branches read SupportsGsm, SupportsNidd, SimCount and the max counts
            // from it.
            configuration.Features = new Features(
                supportsGsm: true, 
                supportsNidd: false, 
                supportsDirectChannels: true,
                mainDataChannelsMaxCount: 2, 
                reserveDataChannelsMaxCount: 2, 
                simCount: 1,
                dataChannelsHasIp: true,
                dataChannelsSupportsAck: true,
                maxMetersCount: 4,
                meterPorts: new MeterPorts[] { MeterPorts.Internal, MeterPorts.External }
            );

            // The OS version is looked up ahead of the loop because it decides the features that
            // every other record is read against, wherever it sits in the array.
            var communicateOsVersion = commonParams.Find(config => config is ConfigCommunicateOsVersion);
            if (communicateOsVersion != null)
            {
                string osVersion = ((ConfigCommunicateOsVersion) communicateOsVersion).OsVersion;
                // Any OS version that does not start with the default modem prefix enters this
                // block, and its module name is rebuilt from the resulting Modems value. A version
                // matching none of the prefixes keeps the default modem. OsVersion must be
                // non-null, since StartsWith is called on it.
                if (!osVersion.StartsWith("BC66"))
                {
                    if (osVersion.StartsWith("M66DS"))
                    {
                        configuration.Features.SimCount = 2;
                        configuration.DeviceInfo.Modem = Modems.M66DS;
                    }
                    else if (osVersion.StartsWith("M66FA"))
                    {
                        configuration.Features.SimCount = 1;
                        configuration.DeviceInfo.Modem = Modems.M66FA;
                    }
                    else if (osVersion.StartsWith("M66FC"))
                    {
                        configuration.Features.SimCount = 1;
                        configuration.DeviceInfo.Modem = Modems.M66FB;
                    }
                    else if (osVersion.StartsWith("BG95M3LAR02A03"))
                    {
                        configuration.Features.SimCount = 1;
                        configuration.DeviceInfo.Modem = Modems.BG95M3LAR02A03;
                    }

                    // ModuleName becomes the vendor prefix plus the enum member name, so renaming
                    // a Modems member changes the name shown here.
                    configuration.DeviceInfo.ModuleName = "Quectel_" + Enum.GetName(typeof(Modems), configuration.DeviceInfo.Modem);
                }

                // NIDD support is switched on only for this exact version string, not for a prefix
                // match.
                if (osVersion == "BC66NBR01A11")
                {
                    configuration.Features.SupportsNidd = true;
                }

                // This check runs after the block above, so for such a version the module name
                // rebuilt there is overwritten again. The whole feature set is replaced: no GSM,
                // one main data channel, no reserve channels and one meter on the internal port.
                if (osVersion.StartsWith("XNB"))
                {
                    configuration.Features = new Features(
                        supportsGsm: false, 
                        supportsNidd: false, 
                        supportsDirectChannels: false,
                        mainDataChannelsMaxCount: 1, 
                        reserveDataChannelsMaxCount: 0, 
                        simCount: 0,
                        dataChannelsHasIp: false,
                        dataChannelsSupportsAck: false,
                        maxMetersCount: 1,
                        meterPorts: new MeterPorts[] { MeterPorts.Internal }
                    );
                    configuration.DeviceInfo.ModuleCompany = "Contoso";
                    configuration.DeviceInfo.ModuleName = "XNB";
                    configuration.DeviceInfo.Modem = Modems.Unknown;
                }
            }

            // конфигурация по умолчанию
            configuration.GsmChannels = new GsmChannels()
            {
                MainSim = 1,
                ReturnToMainTimeout = 5
            };

            // Each record type is handled by its own branch, and most branches end with continue.
            // For timezone, day traffic and the device info fields, a later record of the same
            // type overwrites an earlier one.
            foreach (var config in commonParams)
            {
                if (config is ConfigTimezone)
                {
                    var timezone = (ConfigTimezone)config;

                    // CommonParams is created lazily, so it stays null when neither a timezone
                    // record nor a day traffic record is present.
                    if (configuration.CommonParams == null)
                        configuration.CommonParams = new Domain.CommonParams();

                    configuration.CommonParams.Timezone = timezone.Timezone;

                    continue;
                }


                if (config is ConfigDayTraffic)
                {
                    var dayTraffic = (ConfigDayTraffic)config;

                    if (configuration.CommonParams == null)
                        configuration.CommonParams = new Domain.CommonParams();

                    configuration.CommonParams.MaxDayTraffic = dayTraffic.DayTraffic;

                    continue;
                }


                if (config is ConfigCommunicateSerial)
                {                    
                    var serial = (ConfigCommunicateSerial)config;

                    configuration.DeviceInfo.Serial = serial.SerialNumber;

                    continue;
                }

                if (config is ConfigCommunicateOsVersion)
                {
                    var osVersion = (ConfigCommunicateOsVersion)config;

                    configuration.DeviceInfo.OsVersion = osVersion.OsVersion;

                    continue;
                }

                if (config is ConfigCommunicateSoftVersion)
                {
                    var softVersion = (ConfigCommunicateSoftVersion)config;

                    configuration.DeviceInfo.SoftVersion = softVersion.SoftVersion;

                    continue;
                }

                if (config is ConfigCommunicateHardVersion)
                {
                    var hardVersion = (ConfigCommunicateHardVersion)config;

                    configuration.DeviceInfo.HardVersion = hardVersion.HardVersion;

                    continue;
                }


                if (config is ConfigGsmChannels)
                {
                    // GSM records are skipped entirely when the features have no GSM, so
                    // GsmChannels keeps its defaults and no SIM is added here.
                    if (configuration.Features.SupportsGsm)
                    {
                        var gsmChannels = (ConfigGsmChannels)config;

                        if (!configuration.Features.SupportsNidd)
                        {
                            // One SIM is added per channel, up to SimCount. The 1-based index of
                            // the channel marked Main becomes MainSim. For example, channels
                            // [Reserve, Main] with SimCount 2 give MainSim 2 and take
                            // ReturnToMainTimeout from the first channel. With SimCount 1, only
                            // the first channel is read.
                            for (byte i = 0; i < gsmChannels.Channels.Length && i < configuration.Features.SimCount; i++)
                            {
                                var gsmChannel = gsmChannels.Channels[i];

                                switch (gsmChannel.ChannelType)
                                {
                                    case CommChannelType.Main:
                                        configuration.GsmChannels.MainSim = (byte) (i + 1);
                                        break;

                                    case CommChannelType.Reserve:
                                        configuration.GsmChannels.ReturnToMainTimeout = gsmChannel.ReturnToMainTimeout;
                                        break;
                                }

                                configuration.GsmChannels.Sims.Add(MapSim(gsmChannel));
                            }
                        }
                        else
                        {
                            // In NIDD mode, all channels (up to two per SIM) are merged into a
                            // single Domain.Sim. IPv4 channels fill the regular APN and NTP
                            // fields, NIDD channels fill the Nidd fields, and PinCode comes from
                            // whichever channel is read last.
                            var sim = new Domain.Sim();

                            bool mainPresent = false;
                            bool niddPresent = false;

                            for (byte i = 0; i < gsmChannels.Channels.Length && i < configuration.Features.SimCount * 2; i++)
                            {
                                var gsmChannel = gsmChannels.Channels[i];

                                if (gsmChannel.ChannelKind == CommChannelKind.Ipv4)
                                {
                                    sim.Apn = gsmChannel.Apn;
                                    sim.ApnUser = gsmChannel.ApnUser;
                                    sim.ApnPassword = gsmChannel.ApnPassword;
                                    sim.NtpPeriod = gsmChannel.NtpPeriod;
                                    sim.NtpPort = gsmChannel.NtpPort;
                                    sim.NtpServer = gsmChannel.NtpServer;
                                    sim.PinCode = gsmChannel.PinCode;

                                    mainPresent = true;
                                }

                                if (gsmChannel.ChannelKind == CommChannelKind.NIDD)
                                {
                                    sim.NiddApn = gsmChannel.Apn;
                                    sim.NiddApnUser = gsmChannel.ApnUser;
                                    sim.NiddApnPassword = gsmChannel.ApnPassword;
                                    sim.PinCode = gsmChannel.PinCode;

                                    // NIDD channels do not set NtpServer, so it is set to an empty
                                    // string if no IPv4 channel has filled it yet. An IPv4 channel
                                    // read later still overwrites it.
                                    if (sim.NtpServer == null)
                                        sim.NtpServer = string.Empty;

                                    niddPresent = true;
                                }
                            }

                            // The mode is derived from what was seen: both kinds give MIXED, only
                            // NIDD gives NIDD, and only IPv4 or no channels at all leave IPV4.
                            sim.Mode = SimModes.IPV4;

                            if (mainPresent & niddPresent)
                            {
                                sim.Mode = SimModes.MIXED;
                            }

                            if (!mainPresent & niddPresent)
                            {
                                sim.Mode = SimModes.NIDD;
                            }

                            configuration.GsmChannels.Sims.Add(sim);
                        }
                    }

                    continue;
                }


                if (config is ConfigDataChannels2)
                {
                    var dataChannels = (ConfigDataChannels2)config;

                    // Take caps each list at the feature maximum, so extra channels in the record
                    // are dropped. UseAck is true only for the Acknowledgment setting.
                    configuration.DataChannels = new DataChannels()
                    {
                        Main = dataChannels.MainChannels.Take(configuration.Features.MainDataChannelsMaxCount).Select(src => new Domain.DataChannel()
                        {
                            Address = src.Address,
                            Port = src.Port,
                            MeterStatePeriod = src.MeterStatePeriod,
                            UseAck = src.Settings == DataChannelSettings.Acknowledgment,
                            AckTimeout = src.AckTimeout,
                            AckTryCount = src.AckTryCount                            
                        }).ToList(),

                        Reserve = dataChannels.ReserveChannels.Take(configuration.Features.ReserveDataChannelsMaxCount).Select(src => new Domain.DataChannel()
                        {
                            Address = src.Address,
                            Port = src.Port,
                            MeterStatePeriod = src.MeterStatePeriod,
                            UseAck = src.Settings == DataChannelSettings.Acknowledgment,
                            AckTimeout = src.AckTimeout,
                            AckTryCount = src.AckTryCount                            
                        }).ToList()
                    };
                }

                var directChannels = config as ConfigDirectChannels;
                if (directChannels != null)
                {
                    // When direct channels are not supported, the record is consumed but
                    // DirectChannels stays unset.
                    if (configuration.Features.SupportsDirectChannels)
                    {
                        configuration.DirectChannels = directChannels.Channels
                            .Select(src => new Domain.DirectChannel()
                            {
                                ChannelNumber = src.ChannelNumber,
                                Address = src.Address,
                                TcpPort = src.TcpPort,
                                ConnectTimeout = src.ConnectTimeout,
                                IdleTimeout = src.IdleTimeout,
                                SerialPortNumber = src.SerialPortNumber,
                            }).ToList();
                    }
                    continue;
                }
            }

            // This runs after the loop so that the OS version copied from the records is
            // available. It stays null if there was no OS version record.
            configuration.DeviceInfo.ModuleRevision = configuration.DeviceInfo.OsVersion;

            // Meter records are grouped by number in order of first appearance, but the number
            // itself is not kept. Serialize renumbers meters 1..n by list position, so meters
            // numbered 1 and 3 come back as 1 and 2.
            foreach (var meterConfig in configParams.Where(config => config.MeterNumber > 0).GroupBy(config => config.MeterNumber))
            {
                // The meter is added to the list before it is filled, so a group with no
                // recognised record still appears with default values.
                MeterParams meterParams = new MeterParams();

                configuration.MetersParams.Add(meterParams);

                foreach (var config in meterConfig)
                {
                    var meterConfigMeter = config as ConfigMeterParams;
                    if (meterConfigMeter != null)
                    {
                        // A password that is not plain printable text comes back as hex with
                        // PasswordHex set; Serialize turns it back into raw text through
                        // AsHexString.
                        var parsedPassword = AsPasswordString(meterConfigMeter.Password);

                        meterParams.Type = meterConfigMeter.MeterType;
                        meterParams.Address = meterConfigMeter.MeterAddress;
                        meterParams.Password = parsedPassword.Value;
                        meterParams.PasswordHex = parsedPassword.IsHex;
                        meterParams.PortBaud = meterConfigMeter.PortBaud;
                        meterParams.PortDataBits = meterConfigMeter.PortDataBits;
                        // PortName travels as the decimal text of the MeterPorts value.
                        // Convert.ToByte throws FormatException on non-numeric text and
                        // OverflowException above 255.
                        meterParams.PortName = (MeterPorts)Convert.ToByte(meterConfigMeter.PortName);
                        meterParams.PortParity = meterConfigMeter.PortParity;
                        meterParams.PortStopBits = meterConfigMeter.PortStopBits;
                        // The protocol is set to Spodes whatever the record contains.
                        meterParams.Protocol = MeterProtocol.Spodes;

                        continue;
                    }

                    if (config is ConfigTariffSchedule tariffSchedule)
                    {
                        meterParams.TariffSchedule = new MeterTariffSchedule() { TariffCount = tariffSchedule.TariffCount, ScheduleCrc = tariffSchedule.ScheduleCrc, WriteTime = tariffSchedule.WriteTime };
                        continue;
                    }
                    if (config is ConfigPushSchedule pushSchedule)
                    {
                        meterParams.PushSchedule = new MeterPushSchedule() { ScheduleCrc = pushSchedule.ScheduleCrc, WriteTime = pushSchedule.WriteTime };
                        continue;
                    }

                    var meterConfigArchiveParams = config as ConfigArchiveParams;
                    if (meterConfigArchiveParams != null)
                    {
                        meterParams.Archive = new MeterArchiveParams()
                        {
                            PushPeriod = meterConfigArchiveParams.PushPeriod
                        };

                        continue;
                    }

                    var meterConfigInstantParams = config as ConfigInstantParams;
                    if (meterConfigInstantParams != null)
                    {
                        // The HashSet removes duplicate value types, and None entries are dropped.
                        meterParams.Instant = new MeterInstantParams()
                        {
                            PushPeriod = meterConfigInstantParams.PushPeriod,
                            Values = new HashSet<ValueType>(meterConfigInstantParams.ValueTypes.Where(vt => vt != ValueType.None))
                        };

                        continue;
                    }

                    var meterConfigEventsParams = config as ConfigEventsParams;
                    if (meterConfigEventsParams != null)
                    {
                        // A zero period value means disabled and becomes null. Events are kept
                        // only when PushPeriod is positive, and realtime events only when both
                        // realtime periods are positive; otherwise the lists are null. This
                        // matches the zero periods Serialize writes for a missing list. Entries
                        // with JournalType None are dropped.
                        meterParams.Events = new MeterEventsParams()
                        {
                            PushPeriod = meterConfigEventsParams.PushPeriod.Value > 0 ? meterConfigEventsParams.PushPeriod : null,
                            PushRealtimePeriod = meterConfigEventsParams.RealTimePushPeriod.Value > 0 ? meterConfigEventsParams.RealTimePushPeriod : null,
                            RealtimePeriod = meterConfigEventsParams.RealTimePeriod.Value > 0 ? meterConfigEventsParams.RealTimePeriod : null,
                            Events = (meterConfigEventsParams.PushPeriod.Value > 0) ? meterConfigEventsParams.Events
                                .Where(e => e.JournalType != JournalType.None)
                                .Select(x => new Domain.MeterEvent() { JournalType = x.JournalType, EventCode = x.EventCode })
                                .ToList() : null,
                            RealtimeEvents = (meterConfigEventsParams.RealTimePeriod.Value > 0 && meterConfigEventsParams.RealTimePushPeriod.Value > 0) ? meterConfigEventsParams.RealtimeEvents
                                .Where(e => e.JournalType != JournalType.None)
                                .Select(x => new Domain.MeterEvent() { JournalType = x.JournalType, EventCode = x.EventCode })
                                .ToList() : null
                        };

                        continue;
                    }

                    var meterConfigStringParam = config as ConfigStringParam;
                    if (meterConfigStringParam != null)
                    {
                        // Extra is created on the first string parameter, so it stays null for
                        // meters that have none.
                        if (meterParams.Extra == null)
                            meterParams.Extra = new List<NameValue>();

                        meterParams.Extra.Add(new NameValue()
                        {
                            Name = meterConfigStringParam.Name,
                            Value = meterConfigStringParam.Value
                        });

                        continue;
                    }
                }
            }

            // This local function is used only by the non-NIDD GSM branch. It copies the IPv4 APN,
            // NTP and PIN fields and leaves Mode and the Nidd fields unset.
            Domain.Sim MapSim(GsmChannel channel)
            {
                return new Domain.Sim()
                {
                    Apn = channel.Apn,
                    ApnUser = channel.ApnUser,
                    ApnPassword = channel.ApnPassword,
                    NtpPeriod = channel.NtpPeriod,
                    NtpPort = channel.NtpPort,
                    NtpServer = channel.NtpServer,
                    PinCode = channel.PinCode,
                };
            }

            return configuration;
        }

        /// <summary>
        /// Null or whitespace input, and input made only of non-space printable ASCII or word
        /// characters, come back unchanged with IsHex false. Other input is encoded with
        /// ProtocolHelper.TextEncoding and written as hex. Every byte below 15 gives one digit per
        /// byte, otherwise each byte gives two digits. For example, bytes 1,2,3,4,5,6 become
        /// "123456", and bytes 0x20,0x41 become "2041". AsHexString accepts only the 6- and
        /// 12-digit results back.
        /// </summary>
        internal static (string Value, bool IsHex) AsPasswordString(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return (input, false);

            if (!Regex.IsMatch(input, @"^[!-~|\w]+$"))
            {
                var bArray = ProtocolHelper.TextEncoding.GetBytes(input);
                if (bArray.All(b => b < 15))
                {
                    return (Value: bArray.Aggregate("", (s, b) => $"{s}{b:X}"), IsHex: true);
                }
                return (Value: ProtocolHelper.TextEncoding.GetBytes(input).Aggregate("", (s, b) => $"{s}{b:X2}"), IsHex: true);
            }
            return (input, false);
        }
    }
}
