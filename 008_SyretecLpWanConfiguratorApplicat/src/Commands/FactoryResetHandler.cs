/*
 * Runs a factory reset on the connected device and then reconnects to it. The handler first checks
 * the connection state held in the data storage. It then builds three progress operations and
 * resends the whole list to the progress notification service after each state change, so a
 * listener sees the write, reboot and reconnect steps advance in turn. It gets a device from the
 * device factory and asks the device proxy service to reset it and then reboot it. Finally it
 * sends a ConnectCommand through the mediator. Every failure is logged and rethrown.
 */
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Syretec.Mercury.LpWan.Client;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Repository;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Validation;
using Microsoft.Extensions.Options;
using Syretec.LpWan.Configurator.Options;

namespace Syretec.LpWan.Configurator.Application.Commands
{
    public class FactoryResetHandler : IRequestHandler<FactoryResetCommand>
    {
        private readonly IDataStorage _dataStorage;
        private readonly IDeviceFactory _deviceFactory;
        private readonly IDeviceProxyService _deviceProxyService;
        private readonly IClientConfigCallback _clientConfigCallback;
        private readonly ILogger _logger;
        private readonly IMediator _mediator;
        private readonly IMultiOperationsProgressNotificationService _multiOperationsProgressNotificationService;
        private readonly IConnectionLostNotificationService _connectionLostNotificationService;
        /// <summary>
        /// Only used for NIDD connections, where ScefWaitAfterReboot is taken as seconds and
        /// multiplied by 1000 for Task.Delay.
        /// </summary>
        private readonly IOptions<ConnectionOptions> _connectionOptions;

        public FactoryResetHandler(IDataStorage dataStorage, 
            IDeviceFactory deviceFactory, 
            IDeviceProxyService deviceProxyService, 
            IClientConfigCallback clientConfigCallback, 
            ILogger logger, 
            IMediator mediator, 
            IMultiOperationsProgressNotificationService multiOperationsProgressNotificationService,
            IConnectionLostNotificationService connectionLostNotificationService,
            IOptions<ConnectionOptions> connectionOptions)
        {
            // Every dependency is required; a null argument fails construction with an
            // ArgumentNullException naming that parameter.
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            _deviceFactory = deviceFactory ?? throw new ArgumentNullException(nameof(deviceFactory));
            _deviceProxyService = deviceProxyService ?? throw new ArgumentNullException(nameof(deviceProxyService));
            _clientConfigCallback = clientConfigCallback ?? throw new ArgumentNullException(nameof(clientConfigCallback));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _multiOperationsProgressNotificationService = multiOperationsProgressNotificationService ?? throw new ArgumentNullException(nameof(multiOperationsProgressNotificationService));
            _connectionLostNotificationService = connectionLostNotificationService ?? throw new ArgumentNullException(nameof(connectionLostNotificationService));
            _connectionOptions = connectionOptions ?? throw new ArgumentNullException(nameof(connectionOptions));
        }

        /// <summary>
        /// Steps run strictly in order: connection check, validation, factory reset write, reboot,
        /// reconnect. A step starts only if the previous one succeeded, and Unit.Value is returned
        /// only after the reconnect succeeds.
        /// </summary>
        public async Task<Unit> Handle(FactoryResetCommand request, CancellationToken cancellationToken)
        {
            string logPrefix = GetType().Name ?? "";
            _logger.Info($"{logPrefix}: Starting ...");

            try
            {
                _logger.Debug($"{logPrefix}: Validating model ...");

                // A disconnected device stops the command before any progress is published. In
                // NIDD mode the connection-lost notification is raised first with the stored
                // params; other modes, or null params, only get the exception.
                if (!_dataStorage.Connection.IsConnected)
                {
                    if (_dataStorage.Connection.Params != null &&
                        _dataStorage.Connection.Params.Mode == Domain.ConnectionMode.NIDD)
                    {
                        await _connectionLostNotificationService.ConnectionLostAsync(_dataStorage.Connection.Params);
                    }

                    throw new DeviceIsNotConnectedException();
                }

                var validationResult = ValidateRequest(request);
                if (validationResult.HasErrors())
                {
                    throw new ValidationException(validationResult);
                }

                _logger.Debug($"{logPrefix}: Validating model: Done");

                var writingConfiguration = new ProgressOperation("Запись заводских настроек");
                var rebootingDevice = new ProgressOperation("Перезагрузка устройства");
                var connectingToDevice = new ProgressOperation("Ожидание соединения");

                var operations = new List<ProgressOperation> { writingConfiguration, rebootingDevice, connectingToDevice };

                // Publishes the list before any step starts. Each later ChangedAsync call resends
                // the same three objects after one of them changes state.
                await _multiOperationsProgressNotificationService.ChangedAsync(operations);

                _logger.Debug($"{logPrefix}: Factory resetting device ...  (Port: {_dataStorage.Connection.Params.Port}))");

                // The same device instance serves both the reset and the reboot calls.
                IDevice device = _deviceFactory.GetOrCreate(_dataStorage.Connection.Params, _clientConfigCallback);

                writingConfiguration.Exec();
                await _multiOperationsProgressNotificationService.ChangedAsync(operations);

                // On failure the write step is marked failed and published before throwing, so the
                // reboot and reconnect steps are left in their initial state.
                DeviceProxyWriteParamsResult resultWrite = await _deviceProxyService.FactoryResetAsync(device, request.Model.Password);
                if (!resultWrite.IsOk)
                {
                    writingConfiguration.Fail();
                    await _multiOperationsProgressNotificationService.ChangedAsync(operations);
                    throw new DeviceWriteParamsException(resultWrite.ErrorMessage);
                }

                writingConfiguration.Complete();
                await _multiOperationsProgressNotificationService.ChangedAsync(operations);

                _logger.Debug($"{logPrefix}: Writing config params into device: Done");
                _logger.Debug($"{logPrefix}: Rebooting device ... ");

                rebootingDevice.Exec();
                await _multiOperationsProgressNotificationService.ChangedAsync(operations);

                // Reached only after the reset write returned IsOk; the model's password is passed
                // again.
                DeviceProxyRebootResult resultReboot = await _deviceProxyService.RebootAsync(device, request.Model.Password);
                if (!resultReboot.IsOk)
                {
                    rebootingDevice.Fail();
                    await _multiOperationsProgressNotificationService.ChangedAsync(operations);
                    throw new DeviceRebootException(resultReboot.ErrorMessage);
                }

                rebootingDevice.Complete();
                await _multiOperationsProgressNotificationService.ChangedAsync(operations);

                _logger.Debug($"{logPrefix}: Rebooting device: Done ");
                _logger.Debug($"{logPrefix}: Running Connect command after reboot... ");

                connectingToDevice.Exec();
                await _multiOperationsProgressNotificationService.ChangedAsync(operations);
                try
                {
                    // For NIDD the factory's device is destroyed before waiting. For example,
                    // ScefWaitAfterReboot = 30 gives Task.Delay(30000), a 30 second pause before
                    // connecting.
                    if (_dataStorage.Connection.Params.Mode == Domain.ConnectionMode.NIDD)
                    {
                        _deviceFactory.Destroy(); //F2F2 SCEF only fix
                        await Task.Delay(_connectionOptions.Value.ScefWaitAfterReboot * 1000);
                    }

                    // Reconnection is sent as a ConnectCommand through the mediator, built from
                    // the stored params by ToConnectCommandModel.
                    await _mediator.Send(new ConnectCommand
                    {
                        Model = _dataStorage.Connection.Params.ToConnectCommandModel()
                    });

                    connectingToDevice.Complete();
                    await _multiOperationsProgressNotificationService.ChangedAsync(operations);
                }
                catch
                {
                    // An exception from Destroy, the delay or the connect command marks only the
                    // reconnect step failed and is then rethrown unchanged to the outer catch.
                    connectingToDevice.Fail();
                    await _multiOperationsProgressNotificationService.ChangedAsync(operations);
                    throw;
                }

                _logger.Debug($"{logPrefix}: Running Connect command after reboot: Done ");

                _logger.Info($"{logPrefix}: Done");
                return Unit.Value;
            }
            catch (Exception ex)
            {
                // Every failure is logged here with its exception, including
                // DeviceIsNotConnectedException and ValidationException, and then rethrown with
                // its original stack.
                _logger.Error(ex, $"{logPrefix}: Error: {ex.Message}");
                throw;
            }
        }

        private ValidationResult ValidateRequest(FactoryResetCommand request)
        {
            var result = new ValidationResult();

            return result;
        }
    }
}
