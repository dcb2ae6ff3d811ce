/*
 * Answers a MediatR ConfigurationQuery by returning the configuration model held in the injected
 * data storage, but only while the storage's connection reports a connected device.
 */
namespace Syretec.LpWan.Configurator.Application.Queries
{
    using Syretec.LpWan.Configurator.Domain;
    using Syretec.LpWan.Configurator.Exceptions;
    using Syretec.LpWan.Configurator.Repository;
    using MediatR;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class ConfigurationHandler : 
        IRequestHandler<ConfigurationQuery, ConfigurationModel>
    {
        private readonly IDataStorage _dataStorage;

        public ConfigurationHandler(IDataStorage dataStorage)
        {
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
        }

        public Task<ConfigurationModel> Handle(ConfigurationQuery request, CancellationToken cancellationToken)
        {
            // Checked on every call, so a disconnected device fails with
            // DeviceIsNotConnectedException rather than returning the stored model.
            if (!_dataStorage.Connection.IsConnected)
            {
                throw new DeviceIsNotConnectedException();
            }

            return Task.FromResult(_dataStorage.ConfigurationModel);
        }
    }
}
