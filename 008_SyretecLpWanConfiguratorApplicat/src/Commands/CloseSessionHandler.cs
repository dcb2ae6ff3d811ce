/*
 * Ends the current device session and marks the shared connection as not connected. Handle first
 * requires a live connection, with the same opto-port lost-notification as the other commands. It
 * then gets the device and runs a cleanup step chosen by the connection mode. RS485 reboots the
 * device, opto-port destroys the device and waits out transparent mode, and NIDD destroys the
 * device and may stop the SCEF listener. Only after the cleanup does IDataStorage get
 * Connection.NotConnected().
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Syretec.Channels.Nidd;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.Mercury.LpWan.Client;
using MediatR;
using Microsoft.Extensions.Options;

namespace Syretec.LpWan.Configurator.Application.Commands
{
    public class CloseSessionCommand : IRequest
    {
    }

    public class CloseSessionHandler
        : IRequestHandler<CloseSessionCommand>
    {
        private readonly IDeviceProxyService _deviceProxyService;
        private readonly IDeviceFactory _deviceFactory;
        private readonly IClientConfigCallback _clientConfigCallback;
        private readonly IDataStorage _dataStorage;
        private readonly ILogger _logger;
        /// <summary>
        /// Listener for SCEF notifications. It is stopped only when no stored connection remains.
        /// </summary>
        private readonly INotificationsListenerService _scefNotificationsListenerService;
        /// <summary>
        /// Queried to tell whether any other connection still needs the SCEF listener before it is
        /// stopped.
        /// </summary>
        private readonly IConnectionStorage _connectionStorage;
        private readonly IConnectionLostNotificationService _connectionLostNotificationService;
        private readonly IOptions<ConnectionOptions> _connectionOptions;

        public CloseSessionHandler(
            IDeviceProxyService deviceProxyService,
            IDeviceFactory deviceFactory,
            IClientConfigCallback clientConfigCallback,
            IDataStorage dataStorage,
            IConnectionLostNotificationService connectionLostNotificationService,
            IOptions<ConnectionOptions> connectionOptions,
            ILogger logger,
            INotificationsListenerService scefNotificationsListenerService,
            IConnectionStorage connectionStorage)
        {
            _deviceProxyService = deviceProxyService ?? throw new ArgumentNullException(nameof(deviceProxyService));
            _deviceFactory = deviceFactory ?? throw new ArgumentNullException(nameof(deviceFactory));
            _clientConfigCallback = clientConfigCallback ?? throw new ArgumentNullException(nameof(clientConfigCallback));
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _scefNotificationsListenerService = scefNotificationsListenerService ??
                                                throw new ArgumentNullException(nameof(scefNotificationsListenerService));
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
            _connectionLostNotificationService = connectionLostNotificationService ??
                                                 throw new ArgumentNullException(nameof(connectionLostNotificationService));
            _connectionOptions = connectionOptions ?? throw new ArgumentNullException(nameof(connectionOptions));
        }

        #region Implementation of IRequestHandler<in CloseSessionCommand,Unit>

        public async Task<Unit> Handle(CloseSessionCommand request, CancellationToken cancellationToken)
        {

            var logPrefix = GetType().Name ?? "";

            _logger.Info($"{logPrefix}: Starting ...");
            try
            {
                // Fails fast when nothing is connected. For an opto-port link, listeners are first
                // told the connection was lost.
                if (!_dataStorage.Connection.IsConnected)
                {
                    if (_dataStorage.Connection.Params != null &&
                        _dataStorage.Connection.Params.Mode == ConnectionMode.OptoPort)
                    {
                        await _connectionLostNotificationService.ConnectionLostAsync(_dataStorage.Connection.Params);
                    }

                    throw new DeviceIsNotConnectedException();
                }

                // The device is fetched even for modes that only destroy it, so the factory holds
                // an instance for the current parameters.
                var device = _deviceFactory.GetOrCreate(
                    _dataStorage.Connection.Params,
                    _clientConfigCallback);

                // The RS485 reboot is best effort. A non-OK result or a thrown exception is only
                // logged, so the session still closes and the stored connection is still reset.
                if (_dataStorage.Connection.Params.Mode == ConnectionMode.RS485)
                {
                    try
                    {
                        // The reboot is called with an empty password string.
                        var rebootResult = await _deviceProxyService.RebootAsync(device, String.Empty);
                        if (!rebootResult.IsOk)
                        {
                            _logger.Error(
                                $"{logPrefix}: Error: _deviceProxyService.RebootAsync returned ( IsOk = {rebootResult.IsOk}, ErrorMessage = {rebootResult.ErrorMessage})");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"{logPrefix}: Error: _deviceProxyService.RebootAsync threw {ex.Message}");
                    }
                }

                if (_dataStorage.Connection.Params.Mode == ConnectionMode.OptoPort)
                {
                    _logger.Debug($"{logPrefix}: Destroying device ... ");
                    _deviceFactory.Destroy();
                    _logger.Debug($"{logPrefix}: Destroying device: Done");

                    // TransparentModeWait is in seconds. A value of 5 makes the sleep below last
                    // 5000 ms.
                    var timeout = _connectionOptions.Value.TransparentModeWait;

                    _logger.Debug($"{logPrefix}: Waiting for transparent mode to finish ({timeout} seconds) ...");
                    // Thread.Sleep runs on a pool thread, so the caller's thread is not blocked.
                    // The token passed to Task.Run can only stop the work before it starts; once
                    // sleeping, the full wait elapses.
                    await Task.Run(() =>
                    {
                        Thread.Sleep(timeout * 1000);
                    }, cancellationToken);
                    _logger.Debug($"{logPrefix}: Waiting for transparent mode to finish ({timeout} seconds): Done");
                }

                if (_dataStorage.Connection.Params.Mode == ConnectionMode.NIDD)
                {
                    _logger.Debug($"{logPrefix}: Destroying device ... ");
                    _deviceFactory.Destroy();
                    _logger.Debug($"{logPrefix}: Destroying device: Done");

                    // The listener is stopped only when connection storage reports no connection,
                    // so a listener still in use elsewhere keeps running.
                    if (!_connectionStorage.IsConnected())
                    {
                        _logger.Debug($"{logPrefix}: Closing SCEF notifications listener ... ");
                        _scefNotificationsListenerService.StopListener();
                        _logger.Debug($"{logPrefix}: Closing SCEF notifications listener: Done");
                    }
                }

                // This runs only if the steps above did not throw. On any exception other than an
                // RS485 reboot failure, the stored connection is left as it was.
                _dataStorage.UpdateConnection(Connection.NotConnected());

                _logger.Info($"{logPrefix}: Done");

                return Unit.Value;
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so the caller sees the original exception.
                _logger.Error(ex, $"{logPrefix}: Error: {ex.Message}");
                throw;
            }
        }

        #endregion
    }
}
