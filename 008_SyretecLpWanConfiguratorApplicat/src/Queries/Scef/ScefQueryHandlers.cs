using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Repository.Scef;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    /// <summary>The SCEF session's settings, without the password.</summary>
    public class ConnectionParamsHandler : IRequestHandler<ConnectionParamsQuery, ConnectionParamsModel>
    {
        private readonly IConnectionStorage _connectionStorage;

        public ConnectionParamsHandler(IConnectionStorage connectionStorage)
        {
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
        }

        public Task<ConnectionParamsModel> Handle(ConnectionParamsQuery request, CancellationToken cancellationToken)
        {
            // Reading the settings before a session exists is refused with
            // InvalidOperationException. The password is not put into the model.
            if (!_connectionStorage.IsConnected())
                throw new InvalidOperationException("Подключение не выполнено");
            var p = _connectionStorage.GetConnectionParams();
            return Task.FromResult(new ConnectionParamsModel(p.NotificationUri, p.ScsAsId, p.Username));
        }
    }

    /// <summary>A device's NIDD configuration as the edit form shows it.</summary>
    public class ConfigurationEditHandler : IRequestHandler<ConfigurationEditQuery, ConfigurationEditModel>
    {
        private readonly IConnectionStorage _connectionStorage;

        public ConfigurationEditHandler(IConnectionStorage connectionStorage)
        {
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
        }

        public Task<ConfigurationEditModel> Handle(ConfigurationEditQuery request, CancellationToken cancellationToken)
        {
            if (!_connectionStorage.IsConnected())
                throw new InvalidOperationException("Подключение не выполнено");
            // An unknown ExternalId is a BusinessLogicException naming the id, never a null
            // result.
            var device = _connectionStorage.GetDevice(request.ExternalId)
                ?? throw new BusinessLogicException($"Устройство не найдено (ExternalId = {request.ExternalId})");
            // Taken into a list once, so the count, the maximum and the projection all read the
            // same destinations.
            var destinations = device.Configuration.NotificationDestinations.ToList();
            return Task.FromResult(new ConfigurationEditModel
            {
                ExternalId = device.ExternalId,
                ConfigId = device.Configuration.ConfigId,
                Duration = destinations.Count == 0 ? 0 : destinations.Max(d => d.DateTo).ToUnixTimeSeconds(),
                NotificationDestinations = destinations.Select(d => d.Uri.OriginalString).ToList()
            });
        }
    }
}
