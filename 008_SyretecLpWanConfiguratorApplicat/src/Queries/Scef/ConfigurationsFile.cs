/*
 * Builds a downloadable document with one row per notification destination across all stored
 * devices. The handler reads the connection parameters once and shares their ScsAsId across every
 * row. It then flattens each device's destinations, tagged with the device's external id and
 * config id, and passes the rows to the document generator.
 */
using Syretec.LpWan.Configurator.Docs;
using Syretec.LpWan.Configurator.Docs.Scef;
using Syretec.LpWan.Configurator.Repository.Scef;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class ConfigurationsFileQuery : IRequest<DocFileResult>
    {
    }

    public class ConfigurationsFileHandler : IRequestHandler<ConfigurationsFileQuery, DocFileResult>
    {
        private readonly IConnectionStorage _storage;
        private readonly IConfigDocGen _configDocGen;

        /// <summary>
        /// Both dependencies are required, and null fails at construction.
        /// </summary>
        public ConfigurationsFileHandler(IConnectionStorage storage, IConfigDocGen configDocGen)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _configDocGen = configDocGen ?? throw new ArgumentNullException(nameof(configDocGen));
        }

        public Task<DocFileResult> Handle(ConfigurationsFileQuery request, CancellationToken cancellationToken)
        {
            var gens = new List<ConfigurationGenDto>();
            var connect = _storage.GetConnectionParams();
            foreach(var d in _storage.GetDevices())
            {
                // A device with no destinations adds no rows, so two devices with 3 and 0
                // destinations give 3 rows. DateTo is written with the same format that parsing
                // uses.
                gens.AddRange(d.Configuration.NotificationDestinations.Select(nd => new ConfigurationGenDto(connect.ScsAsId, d.ExternalId, d.Configuration.ConfigId, nd.Uri.OriginalString, nd.DateTo.ToString(ConfigurationParseDto.DurationFormat))));
            }
            // All work runs synchronously, and Task.FromResult only wraps the finished file.
            return Task.FromResult(_configDocGen.Generate(new ConfigDocGenModel(gens)));
        }
    }
}
