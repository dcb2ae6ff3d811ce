/*
 * Imports a configuration file and makes the server's SCEF configurations match it. The uploaded
 * file is buffered and parsed into row DTOs. Duplicate (ExternalId, NotificationDestination) pairs
 * are rejected, and each row becomes a PlatformConfiguration with a parsed Duration. Current
 * server configurations are fetched, and both sides are grouped by ExternalId to work out which
 * config ids to delete and which external ids to create again. All deletions run before any
 * creation. When at least one call was made, ConfigurationsReadCommand is sent so the stored
 * devices are reloaded from the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Docs.Scef;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services.Scef;
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class ConfigurationImportFileHandler : IRequestHandler<ConfigurationsImportFileCommand>
    {
        private readonly IClientFactory _clientFactory;
        private readonly IConnectionStorage _storage;
        private readonly IConfigDocParser _configDocParser;
        private readonly IMediator _mediator;
        private readonly ILogger _logger;

        public ConfigurationImportFileHandler(IClientFactory clientFactory,
            IConnectionStorage storage, 
            IConfigDocParser configDocParser,
            IMediator mediator,
            ILogger logger)
        {
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _configDocParser = configDocParser ?? throw new ArgumentNullException(nameof(configDocParser));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<Unit> Handle(ConfigurationsImportFileCommand r, CancellationToken cancellationToken)
        {
            // An open session is required because the connection parameters and ScsAsId used below
            // come from storage.
            if (!_storage.IsConnected())
            {
                throw new InvalidOperationException("Подключение не выполнено");
            }

            IEnumerable<ConfigurationParseDto> parseDtos;
            // The whole upload is copied into memory, and the parser receives that in-memory copy
            // rather than the original file stream.
            using (var ms = new MemoryStream())
            {
                r.File.CopyTo(ms);
                parseDtos = _configDocParser.Parse(new ConfigDocParseModel(ms));
            }

            // The same ExternalId may appear with different destinations and forms a
            // multi-destination group. Only an exact repeat of both keys is rejected: for example,
            // two rows (A, X) throw, while (A, X) and (A, Y) pass. The message names the first
            // repeated pair found.
            var errGroup = parseDtos
                .GroupBy(c => new { c.ExternalId, c.NotificationDestination })
                .FirstOrDefault(g => g.Count() > 1);
            if (errGroup != null)
            {
                throw new Exception($"Дублирование данных (ExternalId={errGroup.Key.ExternalId}, NotificationDestination={errGroup.Key.NotificationDestination}");
            }

            // Counts DTOs from 1 in the order the parser returned them. The count is used only in
            // error messages and advances only after a row succeeds.
            var rowNumber = 1;
            var nextConfigurations = new List<PlatformConfiguration>();
            foreach (var pDto in parseDtos)
            {
                // Duration must match DurationFormat exactly under the invariant culture, and
                // AdjustToUniversal yields a UTC value. The first bad row stops the whole import
                // before any server call is made.
                if (!DateTime.TryParseExact(pDto.Duration, ConfigurationParseDto.DurationFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var duration))
                {
                    throw new Exception($"Некорректный формат (Duration='{pDto.Duration}'). Ожидаемый формат: yyyy-MM-ddTHH:mm:ssZ. Строка {rowNumber}");
                }
                // Any constructor failure is rethrown as a plain Exception carrying only the
                // original message plus the row number, so the original exception type is not
                // kept.
                try
                {
                    nextConfigurations.Add(new PlatformConfiguration(pDto.ExternalId, pDto.NotificationDestination, duration));
                }
                catch (Exception ex)
                {
                    throw new Exception($"{ex.Message}. Строка {rowNumber}");
                }
                rowNumber++;
            }

            var connectionParams = _storage.GetConnectionParams();
            var client = _clientFactory.CreateClient(connectionParams.Username, connectionParams.Password);
            var currentConfigurations = (await client.GetConfigurationsAsync(connectionParams.ScsAsId)).Configurations;
            var currGroups = currentConfigurations
                .GroupBy(c => c.ExternalId)
                .ToDictionary(g => g.Key, g => g.ToList());
            var nextGroups = nextConfigurations
                .GroupBy(c => c.ExternalId)
                .ToDictionary(g => g.Key, g => g.ToList());
            // Starts with external ids present only in the file. Ids that exist on both sides are
            // appended later if their contents differ.
            var externalIdsAdd = nextGroups.Keys.Where(k => !currGroups.ContainsKey(k)).ToList();
            var externalIdsDel = currGroups.Keys.Where(k => !nextGroups.ContainsKey(k)).ToList();
            var configIdsDel = new List<string>();

            foreach (var externalIdDel in externalIdsDel)
            {
                // Every distinct config id of an external id that is missing from the file is
                // queued for deletion.
                configIdsDel.AddRange(currGroups[externalIdDel].Select(c => c.ConfigId).Distinct());
            }
            foreach (var externalId in nextGroups.Keys)
            {
                if (currGroups.ContainsKey(externalId))
                {
                    var nextValues = nextGroups[externalId];
                    var currValues = currGroups[externalId];
                    // A shared external id counts as changed when the row counts differ, or when a
                    // file row has no server row with the same destination and the same parsed
                    // duration. For example, server A=[(X,d)] and file A=[(X,d),(Y,d)] gives
                    // counts 2 vs 1, so A's config ids are deleted and both rows are created. The
                    // server Duration is parsed with ParseExact, which throws FormatException if
                    // it does not match the format.
                    if (nextValues.Count != currValues.Count || 
                        nextValues.Any(nv => !currValues.Exists(cv => nv.NotificationDestination == cv.NotificationDestination && nv.Duration == DateTime.ParseExact(cv.Duration, ConfigurationParseDto.DurationFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal))))
                    {
                        configIdsDel.AddRange(currValues.Select(c => c.ConfigId).Distinct());
                        externalIdsAdd.Add(externalId);
                    }
                }
            }

            // Set on the first delete or create call and gates the refresh below.
            var anyChanges = false;
            // Distinct stops a config id that appears under more than one external id from being
            // deleted twice. Calls run one at a time with no rollback, so an exception partway
            // leaves the earlier calls applied.
            foreach (var configId in configIdsDel.Distinct())
            {
                anyChanges = true;
                _logger.Info($"Deleting configuration {configId}...");
                await client.DeletConfiguration(connectionParams.ScsAsId, configId);
            }
            foreach (var externalId in externalIdsAdd)
            {
                // One create call is made per destination row of the group, using the UTC Duration
                // parsed earlier.
                foreach (var value in nextGroups[externalId])
                {
                    anyChanges = true;
                    _logger.Info($"Creating configuration {value.ExternalId}, {value.Duration}, {value.NotificationDestination}...");
                    await client.CreateConfiguration(connectionParams.ScsAsId, 
                        value.ExternalId, 
                        value.Duration, 
                        value.NotificationDestination);
                }
            }

            if (anyChanges)
            {
                // Rereads the server state into storage so the stored devices reflect the deletes
                // and creates.
                await _mediator.Send(new ConfigurationsReadCommand());
            }

            return Unit.Value;
        }
    }
}
