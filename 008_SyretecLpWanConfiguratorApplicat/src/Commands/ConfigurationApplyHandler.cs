using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Repository;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Validation;
using Syretec.Mercury.LpWan.Client;

namespace Syretec.LpWan.Configurator.Application.Commands
{
    /// <summary>
    /// Writes the edited configuration to the module, reads it back into the data storage and, when
    /// asked, keeps it as a template; each step is published as progress.
    /// </summary>
    public class ConfigurationApplyHandler : IRequestHandler<ConfigurationApplyCommand>
    {
        private readonly IDataStorage _dataStorage;
        private readonly IDeviceFactory _deviceFactory;
        private readonly IDeviceProxyService _deviceProxyService;
        private readonly IClientConfigCallback _clientConfigCallback;
        private readonly IProtocolParamsSerializer _protocolParamsSerializer;
        private readonly IConfigurationTemplateRepository _configurationTemplateRepository;
        private readonly IMultiOperationsProgressNotificationService _multiOperationsProgressNotificationService;
        private readonly ILogger _logger;

        public ConfigurationApplyHandler(IDataStorage dataStorage, IDeviceFactory deviceFactory, IDeviceProxyService deviceProxyService,
            IClientConfigCallback clientConfigCallback, IProtocolParamsSerializer protocolParamsSerializer,
            IConfigurationTemplateRepository configurationTemplateRepository,
            IMultiOperationsProgressNotificationService multiOperationsProgressNotificationService, ILogger logger)
        {
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            _deviceFactory = deviceFactory ?? throw new ArgumentNullException(nameof(deviceFactory));
            _deviceProxyService = deviceProxyService ?? throw new ArgumentNullException(nameof(deviceProxyService));
            _clientConfigCallback = clientConfigCallback ?? throw new ArgumentNullException(nameof(clientConfigCallback));
            _protocolParamsSerializer = protocolParamsSerializer ?? throw new ArgumentNullException(nameof(protocolParamsSerializer));
            _configurationTemplateRepository = configurationTemplateRepository ?? throw new ArgumentNullException(nameof(configurationTemplateRepository));
            _multiOperationsProgressNotificationService = multiOperationsProgressNotificationService ?? throw new ArgumentNullException(nameof(multiOperationsProgressNotificationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// All errors are collected, not just the first. The template name is required only when
        /// saving as a template.
        /// </summary>
        private static IValidationResult Validate(ConfigurationApplyCommand request)
        {
            var result = new ValidationResult();
            // nameof is resolved at compile time, so a null Model does not throw here.
            if (request.Model?.Configuration == null)
                result.Add(nameof(request.Model.Configuration), "Required");
            else if (request.Model.Configuration.CommonParams == null)
                result.Add(nameof(ConfigurationModel.CommonParams), "Required");
            if (request.Model?.Template?.SaveAsTemplate == true && string.IsNullOrWhiteSpace(request.Model.Template.TemplateName))
                result.Add(nameof(ConfigurationApplyCommandModel.TemplateModel.TemplateName), "Required");
            return result;
        }

        public async Task<Unit> Handle(ConfigurationApplyCommand request, CancellationToken cancellationToken)
        {
            var logPrefix = GetType().Name;
            // The connection is checked before validation; with no connection, the request is not
            // looked at.
            if (!_dataStorage.Connection.IsConnected)
                throw new DeviceIsNotConnectedException();
            var validationResult = Validate(request);
            if (validationResult.HasErrors())
                throw new ValidationException(validationResult);

            var writing = new ProgressOperation("Запись конфигурации");
            var reading = new ProgressOperation("Чтение конфигурации");
            var operations = new List<ProgressOperation> { writing, reading };
            // The save step is listed only when asked for, so the plan shows two or three steps
            // from the start.
            var saving = request.Model.Template?.SaveAsTemplate == true ? new ProgressOperation("Сохранение шаблона") : null;
            if (saving != null) operations.Add(saving);
            // The full plan is published before any step starts.
            await _multiOperationsProgressNotificationService.ChangedAsync(operations);

            var device = _deviceFactory.GetOrCreate(_dataStorage.Connection.Params, _clientConfigCallback);
            _logger.Debug($"{logPrefix}: Writing the configuration ...");
            writing.Exec();
            await _multiOperationsProgressNotificationService.ChangedAsync(operations);
            // A missing password is sent as an empty string.
            var written = await _deviceProxyService.WriteConfigAsync(device, request.Model.Password ?? string.Empty, _protocolParamsSerializer.Serialize(request.Model.Configuration));
            if (!written.IsOk)
            {
                // The failure is published before throwing so the list shows the failed step.
                // Later steps are left untouched.
                writing.Fail();
                await _multiOperationsProgressNotificationService.ChangedAsync(operations);
                throw new DeviceWriteParamsException(written.ErrorMessage);
            }
            // Not published on its own; the publish after reading.Exec carries this change too.
            writing.Complete();

            reading.Exec();
            await _multiOperationsProgressNotificationService.ChangedAsync(operations);
            var read = await _deviceProxyService.ReadParamsAsync(device);
            if (!read.IsOk)
            {
                reading.Fail();
                await _multiOperationsProgressNotificationService.ChangedAsync(operations);
                throw new BusinessLogicException(read.ErrorMessage);
            }
            // The storage takes what the module reports back, not the model that was sent.
            _dataStorage.ConfigurationModel = _protocolParamsSerializer.Deserialize(read.ConfigParams);
            reading.Complete();

            if (saving != null)
            {
                saving.Exec();
                await _multiOperationsProgressNotificationService.ChangedAsync(operations);
                // The template keeps the configuration as submitted, not the read-back.
                _configurationTemplateRepository.Add(new ConfigurationTemplate(request.Model.Template.TemplateName, request.Model.Configuration));
                saving.Complete();
            }
            // Publishes the last Complete, which no earlier call has sent.
            await _multiOperationsProgressNotificationService.ChangedAsync(operations);
            _logger.Info($"{logPrefix}: Done");
            return Unit.Value;
        }
    }
}
