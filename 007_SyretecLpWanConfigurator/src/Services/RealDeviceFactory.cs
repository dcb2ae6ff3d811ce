/*
 * Builds real devices from connection parameters. Opto-port and RS485 modes get a serial channel,
 * and NIDD gets a ConcurrentChannel configured from ConnectionOptions. The LpWanConfigParams built
 * here is passed both to the new Device and to its LpWanConfig client, so the two share one
 * parameter object.
 */
using System;
using System.IO.Ports;
using Syretec.Channels;
using Syretec.Channels.Nidd;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Options;
using Syretec.Mercury.LpWan.Client;
using Syretec.Types.Log;
using Microsoft.Extensions.Options;

namespace Syretec.LpWan.Configurator.Services
{
    public class RealDeviceFactory : DeviceFactory 
    {
        private readonly IOptions<ConnectionOptions> _connectionOptions;
        private readonly INotificationsListenerService _notificationsListenerService;
        
        public RealDeviceFactory(ILog log, IOptions<ConnectionOptions> connectionOptions,
            INotificationsListenerService notificationsListenerService) :
            base(log)
        {
            _connectionOptions = connectionOptions ?? throw new ArgumentNullException(nameof(connectionOptions));
            _notificationsListenerService = notificationsListenerService ?? throw new ArgumentNullException(nameof(notificationsListenerService));
        }

        protected override IDevice Create(Connection.ParamsModel connectionParams, IClientConfigCallback clientConfigCallback)
        {
            // Only OptoPort and NIDD map to specific modes. RS485 and any unlisted value give
            // LpWanConfigMode.None.
            LpWanConfigMode ConnectionMode2LpWanConfigMode(ConnectionMode mode)
            {
                switch (mode)
                {
                    case ConnectionMode.OptoPort:
                        return LpWanConfigMode.OpticalPort;
                    case ConnectionMode.RS485:
                        return LpWanConfigMode.None;
                    case ConnectionMode.NIDD:
                        return LpWanConfigMode.SCEF;
                    default:
                        return LpWanConfigMode.None;
                }
            }
            
            // pm and connectionParams are the same object here, so mixing them in the initialisers
            // reads the same values.
            LpWanConfigParams FromConnectionParams(Connection.ParamsModel pm)
            {
                switch (pm.Mode)
                {
                    case ConnectionMode.OptoPort:
                    case ConnectionMode.RS485:
                    {
                        // The serial link is fixed at 9600 baud, 8 data bits, no parity and one
                        // stop bit. RTS and DTR come from the parameters. Both passwords start
                        // empty until Device sets PasswordWrite.
                        return new LpWanConfigParams
                        {
                            Channel = new SerialChannel(
                                connectionParams.Port,
                                9600,
                                Parity.None,
                                8,
                                StopBits.One,
                                pm.Rts,
                                pm.Dtr,
                                Log
                            ),
                            PasswordDecrypt = string.Empty,
                            PasswordWrite = string.Empty,
                            AnswerTimeout = _connectionOptions.Value.AnswerTimeout,
                            KeepAliveInterval = _connectionOptions.Value.KeepAliveInterval,
                            CountTrySend = _connectionOptions.Value.CountTrySend,
                            MaxPackageSize = 100,
                            Log = Log,
                            ConfigCallback = clientConfigCallback,
                            Mode = ConnectionMode2LpWanConfigMode(connectionParams.Mode)
                        };
                    }
                    case ConnectionMode.NIDD:
                    {
                        // The channel timeout is ScefAnswerTimeout minus 2, or 0 when the timeout
                        // is 2 or less. For example, 30 gives 28, and 2 or 1 gives 0.
                        // Convert.ToUInt16 throws OverflowException when the difference is above
                        // 65535. NIDD turns keep-alive off with an interval of 0 and uses the SCEF
                        // retry count.
                        return new LpWanConfigParams
                        {
                            Channel = new ConcurrentChannel(
                                _connectionOptions.Value.ScefApiBaseUri,
                                pm.ScsAsId,
                                pm.ConfigurationId,
                                pm.Username,
                                pm.Password,
                                (uint) Convert.ToUInt16(_connectionOptions.Value.ScefAnswerTimeout > 2
                                    ? _connectionOptions.Value.ScefAnswerTimeout - 2
                                    : 0),
                                _notificationsListenerService,
                                Log),
                            PasswordDecrypt = string.Empty,
                            PasswordWrite = string.Empty,
                            AnswerTimeout = _connectionOptions.Value.ScefAnswerTimeout,
                            KeepAliveInterval = 0,
                            CountTrySend = _connectionOptions.Value.ScefCountTrySend,
                            MaxPackageSize = 100,
                            Log = Log,
                            ConfigCallback = clientConfigCallback,
                            Mode = ConnectionMode2LpWanConfigMode(connectionParams.Mode)
                        };
                    }
                }

                // Any mode outside the three handled values ends here, and the exception message
                // reads as "Mode = " followed by the value.
                throw new NotSupportedException($"{nameof(pm.Mode)} = {pm.Mode}");
            }
            
            var @params = FromConnectionParams(connectionParams);
            // The same params instance goes to both the client and the Device.
            return new Device(@params, new LpWanConfig(@params));
        }
    }
}
