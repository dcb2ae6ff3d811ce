/*
 * Full configuration of one meter: type, protocol, address and password, the serial port and its
 * line settings, and nested sections for tariff and push schedules, archive, instant values,
 * events, extra passwords and extra name-value pairs.
 */
using System;
using System.Collections.Generic;

namespace Syretec.LpWan.Configurator.Domain
{
    public class MeterParams
    {
        public Mercury.LpWan.Protocol.MeterType Type { get; set; }

        public Mercury.LpWan.Protocol.MeterProtocol Protocol { get; set; }

        /// <summary>
        /// This address is unsigned, whereas Connection.ParamsModel.MeterAddress is a signed int.
        /// </summary>
        public uint Address { get; set; }
        public string Password { get; set; }
        public bool PasswordHex { get; set; }
        /// <summary>
        /// PortName holds a MeterPorts enum value rather than a text port name.
        /// </summary>
        public MeterPorts PortName { get; set; }
        public uint PortBaud { get; set; }
        public Mercury.LpWan.Protocol.PortParity PortParity { get; set; }
        public byte PortDataBits { get; set; }
        public Mercury.LpWan.Protocol.PortStopBits PortStopBits { get; set; }
        public MeterTariffSchedule TariffSchedule { get; set; }

        public MeterPushSchedule PushSchedule { get; set; }

        public MeterArchiveParams Archive { get; set; }

        public MeterInstantParams Instant { get; set; }

        public MeterEventsParams Events { get; set; }

        public MeterPasswords Passwords { get; set; }

        public List<NameValue> Extra { get; set; }
    }
}
