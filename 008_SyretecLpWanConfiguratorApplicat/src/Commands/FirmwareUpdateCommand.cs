/*
 * Sends a firmware update command to the connected device's modem, waits for the module to reboot,
 * and then reconnects by sending a ConnectCommand through the mediator. Handle first checks the
 * shared connection in the data storage, then builds the device and the modem command from the
 * request's Url. It disables the connection-lost notification service while the device reboots.
 * The reboot wait polls the connection's lost flag once a second, up to the configured timeout,
 * then sleeps a fixed extra time before reconnecting. Any failure in RS485 mode marks the stored
 * connection as lost, and the finally block turns notifications back on at every exit.
 */
using System;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Docs;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Services.Modem;
using Syretec.Mercury.LpWan.Client;
using Syretec.LpWan.Configurator.Validation;

namespace Syretec.LpWan.Configurator.Application.Commands
{
    #region Model

    /// <summary>
    /// MediatR request with no result value; the handler returns Unit once the device has been
    /// reconnected.
    /// </summary>
    public class FirmwareUpdateCommand : IRequest
    {
        public FirmwareUpdateModel Model { get; set; }
    }

    public class FirmwareUpdateModel
    {
        /// <summary>
        /// Passed to the modem's update-software command builder with a null-forgiving operator, so
        /// nothing on this path checks it for null.
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// Appears only in a debug log line in the handler and is not sent to the device.
        /// </summary>
        public string Version { get; set; }
    }

    #endregion

    #region Handler

    public class FirmwareUpdateHandler : IRequestHandler<FirmwareUpdateCommand, Unit>
    {
        #region Поля

        private readonly IDataStorage _dataStorage;
        private readonly IDeviceFactory _deviceFactory;
        private readonly IDeviceProxyService _deviceProxyService;
        private readonly IClientConfigCallback _clientConfigCallback;
        private readonly ILogger _logger;
        private readonly IConnectionLostNotificationService _connectionLostNotificationService;
        /// <summary>
        /// Supplies WaitRebootTimeout and WaitAfterCommand, both read as whole seconds.
        /// </summary>
        private readonly IOptions<FirmwareUpdateOptions> _firmwareUpdateOptions;
        private readonly IOptions<ConnectionOptions> _connectionOptions;
        /// <summary>
        /// Maps the modem type recorded in the stored device info to the IModem that builds the
        /// update command.
        /// </summary>
        private readonly Func<Modems, IModem> _modemFunc;
        private readonly IMediator _mediator;

        #endregion

        #region Конструкторы

        public FirmwareUpdateHandler(
            IDataStorage dataStorage,
            IDeviceFactory deviceFactory,
            IDeviceProxyService deviceProxyService,
            IClientConfigCallback clientConfigCallback,
            ILogger logger,
            IConnectionLostNotificationService connectionLostNotificationService,
            IOptions<FirmwareUpdateOptions> firmwareUpdateOptions,
            IOptions<ConnectionOptions> connectionOptions,
            Func<Modems, IModem> modemFunc,
            IMediator mediator)
        {
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            _deviceFactory = deviceFactory ?? throw new ArgumentNullException(nameof(deviceFactory));
            _deviceProxyService = deviceProxyService ?? throw new ArgumentNullException(nameof(deviceProxyService));
            _clientConfigCallback = clientConfigCallback ?? throw new ArgumentNullException(nameof(clientConfigCallback));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _connectionLostNotificationService = connectionLostNotificationService ?? throw new ArgumentNullException(nameof(connectionLostNotificationService));
            _firmwareUpdateOptions = firmwareUpdateOptions ?? throw new ArgumentNullException(nameof(firmwareUpdateOptions));
            _connectionOptions = connectionOptions ?? throw new ArgumentNullException(nameof(connectionOptions));
            _modemFunc = modemFunc ?? throw new ArgumentNullException(nameof(modemFunc));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        #endregion

        #region Методы

        public async Task<Unit> Handle(FirmwareUpdateCommand request, CancellationToken cancellationToken)
        {
            string contextName = GetType().Name;
            _logger.Info($"{contextName}: Starting ...");
            try
            {
                #region Валидация реквеста

                _logger.Debug($"{contextName}: Validating model ...");
                // A disconnected device fails before validation. In RS485 mode, and only when
                // params exist, the lost-connection service is told first, with the stored params.
                if (!_dataStorage.Connection.IsConnected)
                {
                    if (_dataStorage.Connection.Params != null && _dataStorage.Connection.Params.Mode == ConnectionMode.RS485)
                    {
                        await _connectionLostNotificationService.ConnectionLostAsync(_dataStorage.Connection.Params);
                    }

                    throw new DeviceIsNotConnectedException();
                }
                ValidationResult validationResult = ValidateRequest(request);
                if (validationResult.HasErrors())
                {
                    throw new ValidationException(validationResult);
                }
                _logger.Debug($"{contextName}: Validating model: Done");

                #endregion

                _logger.Debug($"{contextName}: Sending command (Target Version: {request.Model.Version}, Url: {request.Model.Url})...");

                IDevice device = _deviceFactory.GetOrCreate(_dataStorage.Connection.Params, _clientConfigCallback);
                IModem modem = _modemFunc.Invoke(_dataStorage.ConfigurationModel.DeviceInfo.Modem);
                // The modem's Command delegate turns the Url into a command that the proxy service
                // runs on the device. A result that is not IsOk aborts with
                // UpdateSoftwareException, which carries the error message, before notifications
                // are disabled.
                var updateResult = await _deviceProxyService.ExecModemCommandAsync(device, modem.UpdateSoftwareCommand.Command!(request.Model.Url!));
                if (!updateResult.IsOk)
                {
                    throw new UpdateSoftwareException(updateResult.ErrorMessage);
                }

                _logger.Debug($"{contextName}: Sending command: Done");

                // From here on, the drop of the link during the reboot is not reported. The
                // finally block sets Enabled back to true on every exit, including exceptions
                // thrown before this line.
                _connectionLostNotificationService.Enabled = false;

                #region Ожидание перезагрузки модуля

                _logger.Debug($"{contextName}: Waiting for reboot ( timeout = {_firmwareUpdateOptions.Value.WaitRebootTimeout} secs)...");
                // The do-while waits at least one second even with a timeout of 0. With a timeout
                // of 30 it makes at most 30 one-second delays and leaves early once
                // IsLostConnection is seen. The delay does not observe the cancellation token.
                int seconds = 0;
                do
                {
                    await Task.Delay(1 * 1000);
                    if (_dataStorage.Connection.IsLostConnection)
                    {
                        _logger.Debug($"{contextName}: Connection was lost. Break waiting task");
                        break;
                    }
                    seconds++;
                }
                while (seconds < _firmwareUpdateOptions.Value.WaitRebootTimeout);
                _logger.Debug($"{contextName}: Waiting for reboot ( timeout = {_firmwareUpdateOptions.Value.WaitRebootTimeout} secs): Done");

                // In RS485 mode a reboot must show up as a lost connection. If the wait ended by
                // timeout without one, the module is treated as not responding, and the message
                // asks the user to restore the connection and try again. Other modes skip this
                // check.
                if (_dataStorage.Connection?.Params?.Mode == ConnectionMode.RS485 &&
                    !_dataStorage.Connection.IsLostConnection)
                {
                    throw new BusinessLogicException("Модуль не отвечает. Восстановите подключение и попробуйте ещё раз");
                }

                _logger.Debug($"{contextName}: Waiting {_firmwareUpdateOptions.Value.WaitAfterCommand} secs  ... ");
                // Thread.Sleep blocks a thread-pool thread for WaitAfterCommand seconds. The
                // cancellation token only stops the work from starting if it is already cancelled;
                // it does not cut short a sleep that has begun.
                await Task.Run(
                    () => Thread.Sleep(_firmwareUpdateOptions.Value.WaitAfterCommand * 1000),
                    cancellationToken);
                _logger.Debug($"{contextName}: Waiting {_firmwareUpdateOptions.Value.WaitAfterCommand} secs: Done");

                // Destroy is called on the device factory before the reconnect, and only in NIDD
                // mode.
                if (_dataStorage.Connection.Params.Mode == ConnectionMode.NIDD)
                {
                    _deviceFactory.Destroy();
                }

                #endregion

                #region Посылаем команду Connect

                const byte retries = 2;
                // The condition compares i and then increments it, so there are exactly two
                // attempts. First, i=1 passes and becomes 2, and a failure with i=2 is swallowed.
                // Then i=2 passes and becomes 3, and a failure with i=3 exceeds retries and is
                // rethrown. A success breaks out at once.
                for (byte i = 1; i++ <= retries;)
                {
                    try
                    {
                        _logger.Debug($"{contextName}: Running Connect command after reboot... ");
                        // The connect model is rebuilt from the stored connection params, the same
                        // ones that were in place before the update.
                        await _mediator.Send(new ConnectCommand { Model = _dataStorage.Connection.Params.ToConnectCommandModel() }, cancellationToken);
                        _logger.Debug($"{contextName}: Running Connect command after reboot: Done ");
                        break;
                    }
                    catch
                    {
                        if (i > retries)
                        {
                            throw;
                        }
                    }
                }
                #endregion

                _logger.Info($"{contextName}: Done");

                return Unit.Value;
            }
            catch (Exception ex)
            {
                // Any failure, including a failed reconnect, leaves an RS485 connection recorded
                // as lost in the data storage. The exception is then logged and rethrown
                // unchanged.
                if (_dataStorage.Connection?.Params?.Mode == ConnectionMode.RS485)
                {
                    _dataStorage.UpdateConnection(Connection.Lost(_dataStorage.Connection));
                }
                _logger.Error(ex, $"{contextName}: Error: {ex.Message}");
                throw;
            }
            finally
            {
                _connectionLostNotificationService.Enabled = true;
            }
        }

        private ValidationResult ValidateRequest(FirmwareUpdateCommand request)
        {
            ValidationResult result = new ValidationResult();

            return result;
        }

        #endregion
    }

    #endregion
}
