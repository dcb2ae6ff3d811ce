/*
 * Base for SCEF device operations. DoActionAsync builds a NIDD channel from the options and
 * session credentials, a proxy service, the LpWan client parameters and a Device, runs the
 * caller's action against them, and always disconnects the device afterwards. Validate checks the
 * session, looks up the device by id, requires its read configuration, and checks the requested
 * meter number against the configured meter ids.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Syretec.Channels;
using Syretec.Channels.Nidd;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Validation;
using Syretec.Mercury.LpWan.Client;
using Syretec.Types.Log;
using Microsoft.Extensions.Options;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public abstract class DeviceReadCommand
    {
        protected readonly IOptions<ConnectionOptions> _connectionOptions;
        protected readonly IConnectionStorage _connectionStorage;
        protected readonly IDeviceProxyServiceFactory _deviceProxyServiceFactory;
        protected readonly INotificationsListenerService _notificationsListenerService;
        protected readonly ILog _log;

        /// <summary>
        /// Only log is null-checked; the other dependencies are stored as given.
        /// </summary>
        protected DeviceReadCommand(IConnectionStorage connectionStorage,
            IDeviceProxyServiceFactory deviceProxyServiceFactory,
            INotificationsListenerService notificationsListenerService,
            IOptions<ConnectionOptions> connectionOptions,
            ILog log)
        {
            _connectionOptions = connectionOptions;
            _connectionStorage = connectionStorage;
            _deviceProxyServiceFactory = deviceProxyServiceFactory;
            _notificationsListenerService = notificationsListenerService;
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// device stays null until construction succeeds, so a failure while creating the channel,
        /// proxy or parameters leaves nothing to disconnect. Disconnect also runs when the action
        /// throws.
        /// </summary>
        protected async Task DoActionAsync(Func<DeviceProxyService, IDevice, Task> action, Domain.Scef.Device externalDevice)
        {
            IDevice device = null;
            try
            {
                var channel = CreateChannel(externalDevice);
                var proxy = _deviceProxyServiceFactory.Create();
                var clientParams = GetConfigParams(channel, proxy);
                device = new LpWan.Configurator.Services.Device(clientParams, new LpWanConfig(clientParams));

                await action.Invoke(proxy, device);
            }
            finally
            {
                device?.Disconnect();
            }
        }

        private Channel CreateChannel(Domain.Scef.Device externalDevice)
        {
            var connectionParams = _connectionStorage.GetConnectionParams();
            
            // The channel timeout is ScefAnswerTimeout minus 2, floored at 0: for example, 10
            // gives 8, and 2 or 1 gives 0. Convert.ToUInt16 throws OverflowException when the
            // result does not fit in a UInt16.
            return new Syretec.Channels.Nidd.ConcurrentChannel(_connectionOptions.Value.ScefApiBaseUri,
                externalDevice.ScsAsId, 
                externalDevice.Configuration.ConfigId, 
                connectionParams.Username, 
                connectionParams.Password,
                Convert.ToUInt16(_connectionOptions.Value.ScefAnswerTimeout > 2 ? _connectionOptions.Value.ScefAnswerTimeout - 2 : 0),
                _notificationsListenerService,
                _log);
        }

        private LpWanConfigParams GetConfigParams(Channel channel, IClientConfigCallback configCallback)
        {
            // Keep-alive is off (0), SCEF mode is selected, and the proxy serves as the config
            // callback. The full ScefAnswerTimeout is passed here, while the channel receives the
            // reduced value.
            return new LpWanConfigParams
            {
                Channel = channel,
                AnswerTimeout = _connectionOptions.Value.ScefAnswerTimeout,
                KeepAliveInterval = 0,
                CountTrySend = _connectionOptions.Value.ScefCountTrySend,
                Log = _log,                
                ConfigCallback = configCallback,
                Mode = LpWanConfigMode.SCEF,
            };
        }

        /// <summary>
        /// The returned ValidationResult is always the fresh, empty one, because every failure
        /// throws instead.
        /// </summary>
        protected virtual ValidationResult Validate(int deviceId, byte meterNumber, out Domain.Scef.Device externalDevice)
        {
            var result = new ValidationResult();

            if (!_connectionStorage.IsConnected())
            {
                throw new InvalidOperationException("Подключение не выполнено");
            }

            externalDevice = _connectionStorage.GetDevice(deviceId);
            if (externalDevice == null)
            {
                throw new Exception($"Device not found (Id = {deviceId})");
            }
            var externalId = externalDevice.ExternalId;

            var deviceState = _connectionStorage.GetDeviceState(externalId);
            if (deviceState?.Config == null)
            {
                throw new InvalidOperationException($"Invalid operation. Device config is not available (External Id = {externalId})");
            }

            var meterIds = deviceState.Config.MetersIds();
            // With no meter ids the maximum is 0, so only meter number 0 passes. The check
            // compares against the largest id, not the count: ids {1,2,5} accept meter number 4,
            // while the message reports 3 meters.
            var maxMeterId = meterIds.Any() ? meterIds.Max() : 0;
            if (meterNumber > maxMeterId)
            {
                throw new InvalidOperationException($"Конфигурация модуля связи содержит {meterIds.Count} счётчиков. Попробуйте прочитать конфигурацию и повторите попытку");
            }

            return result;
        }
    }
}
