/*
 * Deletes every SCEF configuration of one ExternalId. It first checks the stored connection and
 * that the ExternalId is not blank. It then fetches all configurations for the stored ScsAsId with
 * the stored credentials, keeps those of the ExternalId, and deletes each distinct ConfigId
 * through the client. Once deletion has started, a ConfigurationsReadCommand is sent through the
 * mediator to reload the list, whether the deletes succeed or not.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services.Scef;
using Syretec.LpWan.Configurator.Validation;
using System.Linq;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Domain;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    #region Model

    public class ConfigurationDeleteCommand : IRequest
    {
        public ConfigurationDeleteModel Model { get; set; }
    }

    public class ConfigurationDeleteModel
    {
        /// <summary>
        /// Required: a null, empty or whitespace value fails with a ValidationException naming this
        /// property.
        /// </summary>
        public string ExternalId { get; set; }
    }

    #endregion

    #region Handler
    public class ConfigurationDeleteHandler : IRequestHandler<ConfigurationDeleteCommand, Unit>
    {
        private readonly IClientFactory _clientFactory;
        private readonly IConnectionStorage _storage;
        private readonly IMediator _mediator;
        private readonly ILogger _logger;

        public ConfigurationDeleteHandler(
            IClientFactory clientFactory,
            IConnectionStorage storage,
            IMediator mediator,
            ILogger logger)
        {
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<Unit> Handle(ConfigurationDeleteCommand r, CancellationToken cancellationToken)
        {
            // Without a connection in the storage, the request fails before validation.
            if (!_storage.IsConnected())
            {
                throw new InvalidOperationException("Подключение не выполнено");
            }

            #region Валидация

            ValidationResult validationResult = new ValidationResult();

            if (string.IsNullOrWhiteSpace(r.Model.ExternalId))
            {
                throw new ValidationException(nameof(r.Model.ExternalId), "Required");
            }

            #endregion

            ConnectionParams connectionParams = _storage.GetConnectionParams();
            IClient client = _clientFactory.CreateClient(connectionParams.Username!, connectionParams.Password!);
            // The whole configuration list for the ScsAsId is read, and only entries whose
            // ExternalId equals the requested one are kept.
            var response = await client.GetConfigurationsAsync(connectionParams.ScsAsId!);
            List<Dto.Scef.ConfigurationsDto.Configuration?> configurationsCurrent = response.Configurations
                                                                       .Where(c => c.ExternalId == r.Model.ExternalId)
                                                                       .ToList();

            bool anyChanges = false;
            try
            {
                // An ExternalId with no configurations fails with a plain Exception. anyChanges is
                // still false at that point, so no refresh is sent.
                if (!configurationsCurrent.Any())
                {
                    throw new Exception($"Конфиграции для {r.Model.ExternalId} не найдены");
                }

                // Set before the first delete, so a failure midway still triggers the reload in
                // the finally block.
                anyChanges = true;
                // Every configuration id of the ExternalId is deleted once, since several entries
                // can share one id.
                foreach (string configId in configurationsCurrent.Select(c => c!.ConfigId!).Distinct())
                {
                    _logger.Info($"Deleting configuration on {connectionParams.ScsAsId} ({configId})...");
                    await client.DeletConfiguration(connectionParams.ScsAsId!, configId);
                }
            }
            finally
            {
                if (anyChanges)
                {
                    // обновление списка конфигураций
                    await _mediator.Send(new ConfigurationsReadCommand());
                }
            }
            return Unit.Value;
        }
    }

    #endregion
}
