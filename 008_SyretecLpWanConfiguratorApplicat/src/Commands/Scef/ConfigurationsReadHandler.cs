/*
 * Rebuilds the stored device list from the server's configurations for the session's ScsAsId. Rows
 * are grouped by ExternalId. Each group becomes one Device whose DeviceConfiguration holds the
 * group's single config id and one NotificationDestination per row. The finished list is passed to
 * SaveDevices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services.Scef;
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class ConfigurationsReadHandler : IRequestHandler<ConfigurationsReadCommand>
    {
        private readonly IClientFactory _clientFactory;
        private readonly IConnectionStorage _connectionStorage;

        public ConfigurationsReadHandler(IClientFactory clientFactory, IConnectionStorage connectionStorage)
        {
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
        }

        public async Task<Unit> Handle(ConfigurationsReadCommand request, CancellationToken cancellationToken)
        {
            // ConnectHandler sends this command only after OpenSession, so this check passes on
            // that path.
            if (!_connectionStorage.IsConnected())
            {
                throw new InvalidOperationException("Подключение не выполнено");
            }

            var connectionParams = _connectionStorage.GetConnectionParams();
            var client = _clientFactory.CreateClient(connectionParams.Username, connectionParams.Password);
            var configurations = (await client.GetConfigurationsAsync(connectionParams.ScsAsId)).Configurations;
            var devices = new List<Device>();
            var configurationGroups = configurations.GroupBy(c => c.ExternalId);

            foreach (var configurationsGroup in configurationGroups)
            {
                // Every row of one external id must share a ConfigId. For example, rows (A, c1)
                // and (A, c2) throw, and SaveDevices is then not reached.
                if (configurationsGroup.Select(c => c.ConfigId).Distinct().Count() > 1)
                {
                    throw new Exception($"Invalid data: extarnal id [{configurationsGroup.Key}] has multiple configuration ids");
                }

                var configId = configurationsGroup.First().ConfigId;                
                // Select is lazy, so new Uri and DateTimeOffset.Parse run only when the
                // destinations are enumerated. A relative or malformed URI or an unparsable
                // Duration throws at that point. DateTimeOffset.Parse uses the current culture.
                var destinations = configurationsGroup.Select(c => new NotificationDestination(new Uri(c.NotificationDestination), DateTimeOffset.Parse(c.Duration)));

                devices.Add(new Device(configurationsGroup.Key,
                    connectionParams.ScsAsId,
                    new DeviceConfiguration(configId, connectionParams.ScsAsId, destinations)
                ));
            }

            _connectionStorage.SaveDevices(devices);

            return Unit.Value;
        }
    }
}
