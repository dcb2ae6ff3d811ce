/*
 * Represents the state of a link to a device as an immutable value that is built only through
 * static factories: NotConnected, Connected, and Lost, which copies the earlier parameters and
 * alert while clearing the connected flag. The nested ParamsModel describes how the link is made
 * in one of three modes. RS485 needs only a port. OptoPort adds meter type, address, password and
 * DTR/RTS line flags. NIDD needs a notification URI and credentials. ParamsModel equality follows
 * the mode of the instance it is called on and compares only the fields that mode uses.
 */
using System;

namespace Syretec.LpWan.Configurator.Domain
{
    public class Connection
    {
        /// <summary>
        /// The constructor is private, so instances come only from the factories below; Connected
        /// is the only one that sets IsConnected to true.
        /// </summary>
        private Connection(bool isConnected, ParamsModel @params = null, ConnectionAlert alert = null)
        {
            IsConnected = isConnected;
            Params = @params;
            Alert = alert;
        }

        public bool IsConnected { get; }
        public ConnectionAlert Alert { get; }
        public ParamsModel Params { get; }
        /// <summary>
        /// This is true for any instance that is not connected, including one from NotConnected
        /// that never connected, so it does not tell Lost apart from NotConnected.
        /// </summary>
        public bool IsLostConnection => !IsConnected;

        public static Connection NotConnected()
        {
            return new Connection(false);
        }

        /// <summary>
        /// Keeps the chosen parameters with a disconnected state; Alert stays null, and with the
        /// parameterless overload Params is null too.
        /// </summary>
        public static Connection NotConnected(ParamsModel @params)
        {
            return new Connection(false, @params);
        }

        public static Connection Connected(ParamsModel @params, ConnectionAlert alert)
        {
            // Params is required for a connected state, while alert may be null.
            if (@params == null) throw new ArgumentNullException(nameof(@params));
            return new Connection(true, @params, alert);
        }

        /// <summary>
        /// Only IsConnected changes; Params and Alert carry over from before, whose members are
        /// read directly, so a null argument throws NullReferenceException.
        /// </summary>
        public static Connection Lost(Connection before)
        {
            return new Connection(false, before.Params, before.Alert);
        }

        public class ParamsModel
        {
            private ParamsModel(
                string port, 
                ConnectionMode mode,
                OpticalPortMeterType meterType, 
                int meterAddress, 
                string meterPassword, 
                bool meterPasswordHex,
                bool dtr, 
                bool rts,
                int transparentModePortNumber)
            {
                Port = port;
                Mode = mode;
                MeterType = meterType;
                MeterAddress = meterAddress;
                MeterPassword = meterPassword;
                MeterPasswordHex = meterPasswordHex;
                Dtr = dtr;
                Rts = rts;
                TransparentModePortNumber = transparentModePortNumber;
            }

            /// <summary>
            /// RS485 form: only the port is meaningful; meter type defaults to MercuryIq and the
            /// numbers to zero, and Equals ignores all of these in this mode.
            /// </summary>
            public ParamsModel(string port)
                : this(port, ConnectionMode.RS485, OpticalPortMeterType.MercuryIq, 0, null, false, false, false, 0)
            {
            }

            /// <summary>
            /// OptoPort form: every meter and line field is set, and all of them take part in
            /// Equals for this mode.
            /// </summary>
            public ParamsModel(
                string port,
                OpticalPortMeterType meterType, 
                int meterAddress,
                string meterPassword,
                bool meterPasswordHex,
                bool dtr,
                bool rts,
                int transparentModePortNumber)
                : this(port, ConnectionMode.OptoPort, meterType, meterAddress, meterPassword, meterPasswordHex, dtr, rts, transparentModePortNumber)
            {

            }

            /// <summary>
            /// This form does not chain to the private constructor, so Port and MeterPassword stay
            /// null, MeterType is the enum's zero value, and the numbers and line flags are 0 or
            /// false. Every argument except externalId must be non-blank.
            /// </summary>
            public ParamsModel(
                string notificationUri,
                string scsAsId,
                string configurationId,
                string username,
                string password,
                string externalId)
            {
                if (string.IsNullOrWhiteSpace(notificationUri))
                    throw new ArgumentException("'notificationUri' cannot be null or whitespace.", nameof(notificationUri));
                if (string.IsNullOrWhiteSpace(configurationId))
                    throw new ArgumentException("Value cannot be null or empty.", nameof(configurationId));
                if (string.IsNullOrWhiteSpace(username))
                    throw new ArgumentException("Value cannot be null or empty.", nameof(username));
                if (string.IsNullOrWhiteSpace(password))
                    throw new ArgumentException("Value cannot be null or empty.", nameof(password));
                if (string.IsNullOrWhiteSpace(scsAsId))
                    throw new ArgumentException("Value cannot be null or whitespace.", nameof(scsAsId));

                Mode = ConnectionMode.NIDD;
                ScsAsId = scsAsId;
                ConfigurationId = configurationId;
                Username = username;
                Password = password;
                NotificationUri = notificationUri;
                ExternalId = externalId;
            }

            public string Port { get; }
            public ConnectionMode Mode { get; }

            public OpticalPortMeterType MeterType { get; }

            public int MeterAddress { get; }
            public string MeterPassword { get; }
            public bool MeterPasswordHex { get; }

            public bool Dtr { get; }

            public bool Rts { get; }

            public int TransparentModePortNumber { get; }

            public string NotificationUri { get; }
            public string ScsAsId { get; }
            public string ConfigurationId { get; }
            public string ExternalId { get; }

            public string Username { get; }
            public string Password { get; }

            /// <summary>
            /// Switches on this instance's Mode, and each branch also checks p.Mode, so params of
            /// different modes never compare equal. For example, two RS485 params on the same port
            /// with different MeterAddress values are equal. A Mode outside the three cases falls
            /// through to false.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj != null)
                {
                    if (obj is ParamsModel p)
                    {
                        switch (Mode)
                        {
                            case ConnectionMode.RS485: return Mode == p.Mode && Port == p.Port;
                            case ConnectionMode.OptoPort:
                                return Mode == p.Mode
                                       && Port == p.Port
                                       && MeterType == p.MeterType
                                       && MeterAddress == p.MeterAddress
                                       && MeterPassword == p.MeterPassword
                                       && MeterPasswordHex == p.MeterPasswordHex 
                                       && Dtr == p.Dtr
                                       && Rts == p.Rts
                                       && TransparentModePortNumber == p.TransparentModePortNumber;
                            // ExternalId is not compared, so two NIDD params that differ only in
                            // ExternalId are equal.
                            case ConnectionMode.NIDD: return Mode == p.Mode
                                 && NotificationUri == p.NotificationUri
                                 && ScsAsId == p.ScsAsId
                                 && ConfigurationId == p.ConfigurationId
                                 && Username == p.Username
                                 && Password == p.Password;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Returning MeterAddress agrees with Equals: RS485 and NIDD instances always carry 0,
            /// and equal OptoPort instances must have the same address.
            /// </summary>
            public override int GetHashCode()
            {
                return MeterAddress;
            }
        }
    }
}
