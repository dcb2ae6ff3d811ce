/*
 * Flattens a ConfigurationModel into protocol records, the reverse of Deserialize. Device-wide
 * records get CommonMeterNumber and are written in a fixed order: timezone, day traffic, GSM
 * channels, then data and direct channels when present. Each meter then gets a number from its
 * list position, followed by its own records. The model's Features decide how many SIMs and data
 * channels are written and whether direct channels are written at all, so the model should carry
 * the features Deserialize produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syretec.LpWan.Configurator.Domain;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Services
{
    public partial class ProtocolParamsSerializer : IProtocolParamsSerializer
    {       
        /// <summary>
        /// CommonParams and Features must be non-null, and so must GsmChannels when GSM is
        /// supported, because they are read without checks. A ConfigGsmChannels record is always
        /// written, even without GSM support.
        /// </summary>
        public ConfigParams[] Serialize(ConfigurationModel configuration)
        {
            List<ConfigParams> result = new List<ConfigParams>();
    
            result.Add(new ConfigTimezone() { MeterNumber = CommonMeterNumber,  Timezone = configuration.CommonParams.Timezone });
            result.Add(new ConfigDayTraffic() { MeterNumber = CommonMeterNumber,  DayTraffic = configuration.CommonParams.MaxDayTraffic });

            if (configuration.Features.SupportsGsm)
            {
                List<GsmChannel> gsmChannels = new List<GsmChannel>();

                // One IPv4 channel is written per SIM, up to SimCount, numbered from 1. The SIM
                // whose number equals MainSim is Main with timeout 0; every other SIM is Reserve
                // and carries ReturnToMainTimeout. For example, MainSim 2 with two SIMs gives
                // [Reserve(timeout), Main(0)], which Deserialize reads back as MainSim 2.
                if (!configuration.Features.SupportsNidd)
                {
                    int number = 1;
                    configuration.GsmChannels.Sims.Take(configuration.Features.SimCount).ToList()
                        .ForEach(sim =>
                        {
                            gsmChannels.Add(new GsmChannel()
                            {
                                Apn = sim.Apn,
                                ApnPassword = sim.ApnPassword,
                                ApnUser = sim.ApnUser,
                                ChannelType = number == configuration.GsmChannels.MainSim ? CommChannelType.Main : CommChannelType.Reserve,
                                NtpPeriod = sim.NtpPeriod,
                                NtpPort = sim.NtpPort,
                                PinCode = sim.PinCode,
                                NtpServer = sim.NtpServer,
                                ReturnToMainTimeout = (number == configuration.GsmChannels.MainSim ? (ushort)0 : configuration.GsmChannels.ReturnToMainTimeout),
                                ChannelKind = CommChannelKind.Ipv4
                            });
                            number++;
                        });
                }
                else
                {
                    // In NIDD mode only the first SIM is written. An empty SIM list yields a GSM
                    // record with no channels.
                    if (configuration.GsmChannels.Sims.Count > 0)
                    {
                        var sim = configuration.GsmChannels.Sims[0];

                        // A mode other than the three cases below adds no channel.
                        switch (sim.Mode)
                        {
                            case SimModes.IPV4:
                                gsmChannels.Add(new GsmChannel()
                                {
                                    ChannelType = CommChannelType.Main,
                                    ChannelKind = CommChannelKind.Ipv4,
                                    Apn = sim.Apn,
                                    ApnPassword = sim.ApnPassword,
                                    ApnUser = sim.ApnUser,
                                    NtpPeriod = sim.NtpPeriod,
                                    NtpPort = sim.NtpPort,
                                    PinCode = sim.PinCode,
                                    NtpServer = sim.NtpServer,
                                    ReturnToMainTimeout = 0
                                });
                                break;

                            // NIDD channels get fixed NTP values (period 1440, port 0, empty
                            // server) rather than the SIM's own.
                            case SimModes.NIDD:
                                gsmChannels.Add(new GsmChannel()
                                {
                                    ChannelType = CommChannelType.Main,
                                    ChannelKind = CommChannelKind.NIDD,
                                    Apn = sim.NiddApn,
                                    ApnPassword = sim.NiddApnPassword,
                                    ApnUser = sim.NiddApnUser,
                                    PinCode = sim.PinCode,
                                    NtpPeriod = 1440,
                                    NtpPort = 0,
                                    NtpServer = string.Empty,
                                    ReturnToMainTimeout = 0
                                });
                                break;

                            // MIXED writes the NIDD channel as Main and the IPv4 channel as
                            // Reserve with a fixed return timeout of 5. Deserialize sees both
                            // kinds and restores MIXED.
                            case SimModes.MIXED:
                                gsmChannels.Add(new GsmChannel()
                                {
                                    ChannelType = CommChannelType.Main,
                                    ChannelKind = CommChannelKind.NIDD,
                                    Apn = sim.NiddApn,
                                    ApnPassword = sim.NiddApnPassword,
                                    ApnUser = sim.NiddApnUser,
                                    PinCode = sim.PinCode,
                                    NtpPeriod = 1440,
                                    NtpPort = 0,
                                    NtpServer = string.Empty,
                                    ReturnToMainTimeout = 0
                                });
                                
                                gsmChannels.Add(new GsmChannel()
                                {
                                    ChannelType = CommChannelType.Reserve,
                                    ChannelKind = CommChannelKind.Ipv4,
                                    Apn = sim.Apn,
                                    ApnPassword = sim.ApnPassword,
                                    ApnUser = sim.ApnUser,
                                    NtpPeriod = sim.NtpPeriod,
                                    NtpPort = sim.NtpPort,
                                    PinCode = sim.PinCode,
                                    NtpServer = sim.NtpServer,
                                    ReturnToMainTimeout = 5
                                });
                                break;
                        }

                    }
                }

                result.Add(new ConfigGsmChannels() { MeterNumber = CommonMeterNumber,  Channels = gsmChannels.ToArray() });
            }
            else
            {
                // Without GSM support, a single placeholder Main IPv4 channel with empty strings
                // is written.
                result.Add(new ConfigGsmChannels() { MeterNumber = CommonMeterNumber,  Channels = new GsmChannel[]
                {
                    new GsmChannel()
                    {
                        Apn = "",
                        ApnPassword = "",
                        ApnUser = "",
                        ChannelType = CommChannelType.Main,
                        NtpPeriod = 1440,
                        NtpPort = 0,
                        PinCode = "",
                        NtpServer = "",
                        ReturnToMainTimeout = 0,
                        ChannelKind = CommChannelKind.Ipv4
                    }
                }});
            }


            // Data channels are written only when the model has them. A null Main or Reserve list
            // becomes an empty array, and each list is capped at the feature maximum.
            if (configuration.DataChannels != null)
            {
                List<DataChannelParams2> mainChannels = new List<DataChannelParams2>();

                if (configuration.DataChannels.Main != null)
                {
                    mainChannels = configuration.DataChannels.Main
                        .Take(configuration.Features.MainDataChannelsMaxCount)
                        .Select(src => new DataChannelParams2()
                        {
                            Address = String.IsNullOrWhiteSpace(src.Address) ? "0.0.0.0" : src.Address,
                            Port = src.Port,
                            MeterStatePeriod = src.MeterStatePeriod,
                            Settings = (src.UseAck ? DataChannelSettings.Acknowledgment : DataChannelSettings.None),
                            AckTimeout = src.AckTimeout,
                            AckTryCount = src.AckTryCount,
                            Protocol = DataChannelProtocol.LpWan
                        })
                        .ToList();
                }

                List<DataChannelParams2> reserveChannels = new List<DataChannelParams2>();

                if (configuration.DataChannels.Reserve != null)
                {
                    reserveChannels = configuration.DataChannels.Reserve
                        .Take(configuration.Features.ReserveDataChannelsMaxCount)
                        .Select(src => new DataChannelParams2()
                        {
                            Address = String.IsNullOrWhiteSpace(src.Address) ? "0.0.0.0" : src.Address,
                            Port = src.Port,
                            MeterStatePeriod = src.MeterStatePeriod,
                            Settings = (src.UseAck ? DataChannelSettings.Acknowledgment : DataChannelSettings.None) ,
                            AckTimeout = src.AckTimeout,
                            AckTryCount = src.AckTryCount,
                            Protocol = DataChannelProtocol.LpWan
                        })
                        .ToList();
                }

                result.Add(new ConfigDataChannels2() { MeterNumber = CommonMeterNumber,  MainChannels = mainChannels.ToArray(), ReserveChannels = reserveChannels.ToArray() });
            }

            // Direct channels are skipped when unsupported, in line with Deserialize, which
            // ignores them in that case.
            if (configuration.Features.SupportsDirectChannels && configuration.DirectChannels != null)
            {
                result.Add(new ConfigDirectChannels()
                {
                    MeterNumber = CommonMeterNumber,
                    Channels = configuration.DirectChannels
                        .Select(src => new Mercury.LpWan.Protocol.DirectChannel()
                        {
                            ChannelNumber = src.ChannelNumber,                            
                            Address = src.Address,
                            TcpPort = src.TcpPort,
                            ConnectTimeout = src.ConnectTimeout,
                            IdleTimeout = src.IdleTimeout,
                            SerialPortNumber = src.SerialPortNumber,
                        }).ToArray()
                });
            }
            
            if (configuration.MetersParams != null)
            {
                // Meter numbers come from list position and start at 1, because 0 is
                // CommonMeterNumber.
                for (byte i = 0; i < configuration.MetersParams.Count; i++)
                {
                    var meter = configuration.MetersParams[i];

                    byte meterNumber = (byte) (i + 1); 

                    // A hex password is turned back into raw text by AsHexString, which throws
                    // FormatException unless it has 6 or 12 hex digits. PortName is sent as the
                    // decimal text of the MeterPorts value.
                    result.Add(new ConfigMeterParams()
                    {
                        MeterNumber = meterNumber,
                        MeterAddress = meter.Address,
                        MeterProtocol = MeterProtocol.Spodes,
                        MeterType = meter.Type,
                        Password = meter.PasswordHex ? AsHexString(meter.Password, "") : meter.Password,
                        PortBaud = meter.PortBaud,
                        PortDataBits = meter.PortDataBits,
                        PortName = ((byte) meter.PortName).ToString(),
                        PortParity = meter.PortParity,
                        PortStopBits = meter.PortStopBits
                    });

                    if (meter.Archive != null)
                    {
                        result.Add(new ConfigArchiveParams()
                        {
                            MeterNumber = meterNumber,                            
                            PushPeriod = meter.Archive.PushPeriod,
                        });
                    }

                    if (meter.Instant != null)
                    {
                        result.Add(new ConfigInstantParams()
                        {
                            MeterNumber = meterNumber,                            
                            PushPeriod = meter.Instant.PushPeriod,
                            ValueTypes = meter.Instant.Values.ToArray()
                        });
                    }

                    if (meter.Events != null)
                    {
                        // An events record is written only if at least one of the two lists is
                        // set.
                        if (meter.Events.Events != null || meter.Events.RealtimeEvents != null)
                        {
                            ConfigEventsParams eventsParams = new ConfigEventsParams() { MeterNumber = meterNumber };
            
                            if (meter.Events.Events != null)
                            {
                                if (meter.Events.PushPeriod != null)
                                    eventsParams.PushPeriod = meter.Events.PushPeriod.Value;

                                eventsParams.Events = meter.Events.Events
                                    .Select(x => new EventInfo() { JournalType = x.JournalType, EventCode = x.EventCode })
                                    .ToArray();
                            }
                            else
                            {
                                // A null Events list is sent with a zero-hour push period, which
                                // Deserialize reads back as a null PushPeriod and null Events.
                                eventsParams.PushPeriod = new Period() { Type = PeriodType.Hours, Value = 0 };
                            }

                            if (meter.Events.RealtimeEvents != null)
                            {
                                if (meter.Events.RealtimePeriod != null)
                                    eventsParams.RealTimePeriod = meter.Events.RealtimePeriod.Value;

                                if (meter.Events.PushRealtimePeriod != null)
                                    eventsParams.RealTimePushPeriod = meter.Events.PushRealtimePeriod.Value;

                                eventsParams.RealtimeEvents = meter.Events.RealtimeEvents
                                    .Select(x => new EventInfo() { JournalType = x.JournalType, EventCode = x.EventCode })
                                    .ToArray();
                            }
                            else
                            {
                                // Both realtime periods are zeroed, so Deserialize restores null
                                // realtime periods and a null RealtimeEvents list.
                                eventsParams.RealTimePeriod = new Period() { Type = PeriodType.Hours, Value = 0 };
                                eventsParams.RealTimePushPeriod = new Period() { Type = PeriodType.Hours, Value = 0 };
                            }

                            result.Add(eventsParams);
                        }
                    }

                    if (meter.Passwords != null)
                    {
                        result.Add(new ConfigPasswords()
                        {
                            MeterNumber = meterNumber,
                            EncryptPassword = meter.Passwords.Encrypt,
                            WritePassword = meter.Passwords.Write
                        });
                    }

                    // Each Extra entry becomes one string parameter record, in list order; a null
                    // list writes none.
                    meter.Extra?.ForEach(v =>
                    {
                        result.Add(new ConfigStringParam()
                        {
                            MeterNumber = meterNumber,
                            Name = v.Name,
                            Value = v.Value
                        });
                    });
                }

            }

            return result.ToArray();
        }
    }
}
