/*
 * Answers a MediatR query for the state of all devices in the storage's collection. After the same
 * connection check as DeviceStateHandler, it maps each stored device state to a DeviceStateModel
 * with identical field rules. The models are collected into one DevicesStateModel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using System.Linq;
using Syretec.LpWan.Configurator.Repository.Scef;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class DevicesStateHandler : IRequestHandler<DevicesStateQuery, DevicesStateModel>
    {
        private readonly IConnectionStorage _storage;

        public DevicesStateHandler(IConnectionStorage storage)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        public Task<DevicesStateModel> Handle(DevicesStateQuery request, CancellationToken cancellationToken)
        {
            // This throws InvalidOperationException before any state is read when the storage is
            // not connected.
            if (!_storage.IsConnected())
            {
                throw new InvalidOperationException("Подключение не выполнено");
            }

            var stateCollection = _storage.GetDevicesState();
            var deviceStateModels = new DevicesStateModel();

            // Select is lazy, so each item is projected only as AddRange enumerates it. An item
            // without Config gets null optional fields and a false meters flag, and an empty
            // collection adds no models.
            deviceStateModels.AddRange(
                stateCollection.Select(ds => new DeviceStateModel(
                    ds.Device.Id,
                    ds.Device.ExternalId,
                    ds.Device.Configuration.ConfigId,
                    ds.Config?.Serial,
                    ds.Config != null
                        ? (long?)new DateTimeOffset(ds.Config.DateRead).ToUnixTimeSeconds()
                        : null,
                    ds.Config?.SoftVersion,
                    ds.Config?.OsVersion,
                    ds.Config?.HasMeters() ?? false)));

            // The whole list is built synchronously, then handed back as a completed task.
            return Task.FromResult(deviceStateModels);
        }
    }
}
