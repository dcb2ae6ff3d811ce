/*
 * Changes the device password on an already open connection, then reboots the device and
 * reconnects. Handle first makes sure the shared connection in IDataStorage is live, then fetches
 * the device from the factory and sends the change. Next it reboots and, for NIDD, drops the
 * device and waits. Finally it dispatches a ConnectCommand through MediatR, built from the same
 * stored parameters. Any failure is logged and rethrown to the caller.
 */
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Validation;
using Syretec.Mercury.LpWan.Client;
using MediatR;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.Application.Commands
{
    /// <summary>
    /// MediatR request with no result value: Handle answers with Unit once the password is changed
    /// and the device is reconnected.
    /// </summary>
    public class ChangePasswordCommand : IRequest
    {
        public ChangePasswordCommandModel Model { get; set; }
    }

    public class ChangePasswordCommandModel
    {
        /// <summary>
        /// Sent as the old password to the change call, and used again for the reboot call that
        /// follows.
        /// </summary>
        public string Current { get; set; }
        public string New { get; set; }
    }

    public class ChangePasswordHandler
        : IRequestHandler<ChangePasswordCommand>
    {
        private readonly IDeviceProxyService _deviceProxyService;
        private readonly IDeviceFactory _deviceFactory;
        private readonly IClientConfigCallback _clientConfigCallback;
        private readonly IDataStorage _dataStorage;
        private readonly ILogger _logger;
        private readonly IConnectionLostNotificationService _connectionLostNotificationService;
        /// <summary>
        /// Supplies ScefWaitAfterReboot, in seconds, for the pause after a NIDD reboot.
        /// </summary>
        private readonly IOptions<ConnectionOptions> _connectionOptions;
        /// <summary>
        /// Used only to dispatch the ConnectCommand that restores the connection after the reboot.
        /// </summary>
        private readonly IMediator _mediator;

        public ChangePasswordHandler(
            IDeviceProxyService deviceProxyService,
            IDeviceFactory deviceFactory,
            IClientConfigCallback clientConfigCallback,
            IDataStorage dataStorage,
            IConnectionLostNotificationService connectionLostNotificationService,
            IOptions<ConnectionOptions> connectionOptions,
            IMediator mediator,
            ILogger logger)
        {
            _deviceProxyService = deviceProxyService ?? throw new ArgumentNullException(nameof(deviceProxyService));
            _deviceFactory = deviceFactory ?? throw new ArgumentNullException(nameof(deviceFactory));
            _clientConfigCallback = clientConfigCallback ?? throw new ArgumentNullException(nameof(clientConfigCallback));
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _connectionLostNotificationService = connectionLostNotificationService ??
                                                 throw new ArgumentNullException(nameof(connectionLostNotificationService));
            _connectionOptions = connectionOptions ?? throw new ArgumentNullException(nameof(connectionOptions));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        #region Implementation of IRequestHandler<in ChangePasswordCommand,Unit>

        public async Task<Unit> Handle(ChangePasswordCommand request, CancellationToken cancellationToken)
        {
            // The prefix is the runtime type name, so every log line of one run can be grouped.
            var logPrefix = GetType().Name ?? "";

            _logger.Info($"{logPrefix}: Starting ...");
            try
            {
                _logger.Debug($"{logPrefix}: Validating model ...");

                // Connection state is checked before anything is sent, because every later step
                // uses the stored Params. For an opto-port link, listeners are told the connection
                // was lost, and then the request still fails with DeviceIsNotConnectedException.
                if (!_dataStorage.Connection.IsConnected)
                {
                    if (_dataStorage.Connection.Params != null &&
                        _dataStorage.Connection.Params.Mode == ConnectionMode.OptoPort)
                    {
                        await _connectionLostNotificationService.ConnectionLostAsync(_dataStorage.Connection.Params);
                    }

                    throw new DeviceIsNotConnectedException();
                }

                // Errors found here stop the command before the device is touched.
                var validationResult = ValidateRequest(request);
                if (validationResult.HasErrors())
                {
                    throw new ValidationException(validationResult);
                }

                _logger.Debug($"{logPrefix}: Validating model: Done");

                // The device comes from the factory, keyed by the stored connection parameters,
                // and the same instance is used for both the change and the reboot.
                var device = _deviceFactory.GetOrCreate(_dataStorage.Connection.Params, _clientConfigCallback);

                _logger.Debug($"{logPrefix}: Changing password ...");
                var response = await _deviceProxyService.ChangePasswordsAsync(
                    device,
                    request.Model.Current,
                    request.Model.New);
                // A device-level refusal comes back as a response, not an exception, so it is
                // turned into DeviceWriteParamsException carrying the device's message.
                if (!response.IsOk)
                {
                    throw new DeviceWriteParamsException(response.ErrorMessage);
                }

                _logger.Debug($"{logPrefix}: Changing password: Done");

                _logger.Debug($"{logPrefix}: Rebooting ...");
                // The reboot runs only after a successful change. A failed reboot becomes
                // DeviceRebootException, and the reconnect is skipped.
                var rebootResult = await _deviceProxyService.RebootAsync(device, request.Model.Current);
                if (!rebootResult.IsOk)
                {
                    throw new DeviceRebootException(rebootResult.ErrorMessage);
                }

                _logger.Debug($"{logPrefix}: Rebooting: Done");
                // For NIDD the cached device is destroyed, and the handler pauses before
                // reconnecting. The option is in seconds, so a value of 30 gives
                // Task.Delay(30000), a 30 s wait.
                if (_dataStorage.Connection.Params.Mode == ConnectionMode.NIDD)
                {
                    _deviceFactory.Destroy();
                    await Task.Delay(_connectionOptions.Value.ScefWaitAfterReboot * 1000);
                }

                _logger.Debug($"{logPrefix}: Running Connect command after reboot... ");
                // Reconnecting reuses the stored parameters, converted to a ConnectCommand model,
                // and passes the caller's cancellation token.
                await _mediator.Send(
                    new ConnectCommand {
                        Model = _dataStorage.Connection.Params.ToConnectCommandModel()
                    },
                    cancellationToken);
                _logger.Debug($"{logPrefix}: Running Connect command after reboot: Done ");

                _logger.Info($"{logPrefix}: Done");

                return Unit.Value;

            }
            catch (Exception ex)
            {
                // Every failure above ends here; it is logged with its message, and the bare throw
                // keeps the original stack trace.
                _logger.Error(ex, $"{logPrefix}: Error: {ex.Message}");
                throw;
            }
        }

        #endregion

        private ValidationResult ValidateRequest(ChangePasswordCommand request)
            => new ValidationResult();
    }
}
