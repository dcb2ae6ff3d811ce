/*
 * Answers a MediatR query for one device's state. It first checks that the storage is connected,
 * then reads the state by the request's external id. It flattens the device and its optional read
 * configuration into a DeviceStateModel and returns it as an already completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Repository.Scef;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class DeviceStateHandler : IRequestHandler<DeviceStateQuery, DeviceStateModel>
    {
        private readonly IConnectionStorage _storage;

        public DeviceStateHandler(IConnectionStorage storage)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        public Task<DeviceStateModel> Handle(DeviceStateQuery r, CancellationToken cancellationToken)
        {
            // The connection check runs before any lookup, so a query against unconnected storage
            // throws InvalidOperationException instead of reading state.
            if (!_storage.IsConnected())
            {
                throw new InvalidOperationException("Подключение не выполнено");
            }

            var ds = _storage.GetDeviceState(r.ExternalId);
            // With a null Config, the serial, read time and versions stay null and the meters flag
            // is false. DateRead becomes Unix seconds through DateTimeOffset: a UTC value 100
            // seconds after the epoch gives 100, while a Local or Unspecified Kind is taken as
            // local time.
            return Task.FromResult(
                new DeviceStateModel(
                    ds.Device.Id,
                    ds.Device.ExternalId, 
                    ds.Device.Configuration.ConfigId, 
                    ds.Config?.Serial,
                    ds.Config != null
                        ? (long?)new DateTimeOffset(ds.Config.DateRead).ToUnixTimeSeconds()
                        : null,
                    ds.Config?.SoftVersion, 
                    ds.Config?.OsVersion,
                    ds.Config?.HasMeters() ?? false));
        }
    }
}
