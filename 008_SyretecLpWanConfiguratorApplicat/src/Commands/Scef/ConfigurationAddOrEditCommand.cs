/*
 * Brings the SCEF configurations for one ExternalId in line with a requested list of notification
 * destinations and an expiry date. The request is first validated locally: one
 * PlatformConfiguration is built per destination, and every error is collected into a single
 * ValidationException. The handler then reads the current configurations from the server with the
 * stored credentials and ScsAsId and compares them with the requested set. It creates them, or
 * deletes and recreates them, through the client. When anything was sent, a
 * ConfigurationsReadCommand is dispatched through the mediator to reload the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Docs;
using Syretec.LpWan.Configurator.Docs.Scef;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Dto.Scef;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services.Scef;
using Syretec.LpWan.Configurator.Validation;
using System.Linq;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Domain;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    #region Model

    public class ConfigurationAddOrEditCommand : IRequest
    {
        public ConfigurationAddOrEditModel Model { get; set; }
    }

    public class ConfigurationAddOrEditModel
    {
        public string ExternalId { get; set; }
        /// <summary>
        /// Unix time in seconds; only its date part is kept as the expiry.
        /// </summary>
        public long Duration { get; set; }
        /// <summary>
        /// A null or empty list adds a validation error. Each entry, null included, goes to the
        /// PlatformConfiguration constructor, and any exception it throws becomes a validation
        /// error.
        /// </summary>
        public IEnumerable<string?>? NotificationDestinations { get; set; }
    }

    #endregion

    #region Handler
    public class ConfigurationAddOrEditHandler : IRequestHandler<ConfigurationAddOrEditCommand, Unit>
    {
        private readonly IClientFactory _clientFactory;
        private readonly IConnectionStorage _storage;
        private readonly IMediator _mediator;
        private readonly ILogger _logger;

        public ConfigurationAddOrEditHandler(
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

        /// <summary>
        /// Creates the configurations for ExternalId when none exist. If the set of destinations or
        /// the expiry date differs, the current ones are deleted and every configuration is
        /// recreated. Nothing is sent when the sets already match.
        /// </summary>
        public async Task<Unit> Handle(ConfigurationAddOrEditCommand r, CancellationToken cancellationToken)
        {
            // The connection storage must report a connection before any validation or server call
            // runs.
            if (!_storage.IsConnected())
            {
                throw new InvalidOperationException("Подключение не выполнено");
            }

            #region Валидация

            ValidationResult validationResult = new ValidationResult();

            if (r.Model.NotificationDestinations == null || !r.Model.NotificationDestinations.Any())
            {
                validationResult.Add("", "На заданы урлы нотификации. Добавьте урлы и повторите попытку.");
            }
            
            // FromUnixTimeSeconds yields a zero offset, so .Date is midnight of the UTC day; a
            // value at 23:30 UTC keeps that day, not the next. It is then compared with the local
            // DateTime.Today, so it must fall on tomorrow or later.
            DateTime duration = DateTimeOffset.FromUnixTimeSeconds(r.Model.Duration).Date;

            if (duration < DateTime.Today.AddDays(1))
            {
                validationResult.Add("", $"Минимально возможное значение срока действия - завтра ({DateTime.Today.AddDays(1).ToShortDateString()})");
            }

            List<PlatformConfiguration> configurationsNext = new List<PlatformConfiguration>();
            // Every destination is tried even after an earlier one fails, so all problems are
            // reported together. The empty fallback covers a null list, whose error has already
            // been added.
            foreach (string? url in r.Model.NotificationDestinations ?? Enumerable.Empty<string?>())
            {
                try
                {
                    var c = new PlatformConfiguration(r.Model.ExternalId, url, duration);
                    configurationsNext.Add(c);
                }
                catch (Exception ex)
                {
                    validationResult.Add("", ex.Message);
                }
            }

            // Nothing is read from or written to the server while any validation error exists.
            if (validationResult.HasErrors())
            {
                throw new ValidationException(validationResult);
            }

            #endregion

            ConnectionParams connectionParams = _storage.GetConnectionParams();
            IClient client = _clientFactory.CreateClient(connectionParams.Username!, connectionParams.Password!);
            // All configurations for the ScsAsId are fetched and then filtered by ExternalId, so
            // configurations of other ExternalIds are never touched.
            var response = await client.GetConfigurationsAsync(connectionParams.ScsAsId!);
            var configurationsCurrent = response.Configurations
                                                .Where(c => c.ExternalId == r.Model.ExternalId)
                                                .ToList();

            // Set before the first server write, so the finally block reloads the list even when a
            // create or delete fails partway and leaves the server state mixed.
            bool anyChanges = false;
            try
            {
                // With no current entries, every requested configuration is created. Returning
                // here still runs the finally refresh.
                if (!configurationsCurrent.Any())
                {
                    anyChanges = true;
                    foreach (PlatformConfiguration configurationNew in configurationsNext)
                    {
                        await client.CreateConfiguration(
                            connectionParams.ScsAsId!,
                            configurationNew.ExternalId!,
                            configurationNew.Duration,
                            configurationNew.NotificationDestination!);
                    }

                    return Unit.Value;
                }

                // пересоздаём конфигурацию полностью, если какой-либо тег отличается
                if (configurationsNext.Count != configurationsCurrent.Count ||
                    configurationsNext.Any(
                        nv => !configurationsCurrent.Exists(
                            cv => nv.NotificationDestination == cv.NotificationDestination &&
                            // передождествление значений, т.к. на ноль часов ScEF их дополняет дополнительными секундами
                            nv.Duration == DateTime.ParseExact(cv.Duration, ConfigurationParseDto.DurationFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal))
                        )
                    )
                {
                    anyChanges = true;
                    // Every distinct matching ConfigId is deleted before all the entries are
                    // recreated.
                    foreach (string configId in configurationsCurrent.Select(c => c.ConfigId!).Distinct())
                    {
                        _logger.Info($"Deleting configuration on {connectionParams.ScsAsId} ({configId})...");
                        await client.DeletConfiguration(
                            connectionParams.ScsAsId!,
                            configId);
                    }

                    // Creation follows the deletes in the order of the requested destinations. A
                    // failure stops the loop, so the remaining destinations are not created.
                    foreach (PlatformConfiguration configurationNew in configurationsNext)
                    {
                        _logger.Info($"Creating configuration on {connectionParams.ScsAsId} ({configurationNew.ExternalId}, {configurationNew.Duration}, {configurationNew.NotificationDestination})...");
                        await client.CreateConfiguration(
                            connectionParams.ScsAsId!,
                            configurationNew.ExternalId!,
                            configurationNew.Duration,
                            configurationNew.NotificationDestination!);
                    }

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
            // Reached either when the current set already matched, with no server writes and no
            // refresh, or after a full recreate.
            return Unit.Value;
        }
    }

    #endregion
}
