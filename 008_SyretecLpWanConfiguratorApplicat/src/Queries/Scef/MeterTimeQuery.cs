/*
 * Returns the stored clock state of one meter on a device, read from connection storage. The
 * handler finds the device by id, then the meter by id among that device's stored data. It maps
 * the stored state's read start, read end, meter time, last sync time and sync type into a
 * MeterTimeDto. An unknown device throws, while an unknown meter or missing state gives nulls in
 * the model.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos;
using Syretec.LpWan.Configurator.Repository.Scef;
using System;
using Syretec.LpWan.Configurator.Domain.Scef;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class MeterTimeQuery : IRequest<MeterTimeModel>
    {
        public int DeviceId { get; set; }

        public int MeterId { get; set; }
    }

    public class MeterTimeModel
    {
        public MeterTimeModel(int id, string serial, MeterTimeDto time)
        {
            Id = id;
            Time = time;
            Serial = serial;
        }

        public int Id { get; private set; }

        public string Serial { get; private set; }

        public MeterTimeDto Time { get; private set; }
    }

    public class MeterTimeHandler : IRequestHandler<MeterTimeQuery, MeterTimeModel>
    {
        private readonly IConnectionStorage _connectionStorage;

        public MeterTimeHandler(IConnectionStorage connectionStorage)
        {
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
        }

        /// <summary>
        /// Unknown device throws; unknown meter returns a model with null serial and time. A
        /// known meter with no stored state returns its serial and a null time.
        /// </summary>
        public Task<MeterTimeModel> Handle(MeterTimeQuery request, CancellationToken cancellationToken)
        {
            var deviceId = request.DeviceId;
            var device = _connectionStorage.GetDevice(deviceId);
            if (device == null)
            {
                // The device id is put into the message of a plain Exception.
                throw new Exception($"Device not found (Id = {deviceId}");
            }

            var metersData = _connectionStorage.GetMetersData(device.ExternalId);
            // The first meter entry with the requested Id is used.
            var meterData = metersData.FirstOrDefault(md => md.Id == request.MeterId);
            if (meterData == null)
            {
                return Task.FromResult(new MeterTimeModel(request.MeterId, null, null));
            }

            // DateReadStart and DateRead are both converted to Unix seconds. A LastSyncTime equal
            // to default(DateTime) is sent as null rather than converted.
            var model = new MeterTimeModel(
                request.MeterId,
                meterData.Serial,
                meterData.State == null ? null : new MeterTimeDto(
                    meterData.State.DateReadStart.ToUnixTimeSeconds(),
                    meterData.State.DateRead.ToUnixTimeSeconds(),
                    meterData.State.DateMeter.ToUnixTimeSecondsAsUnspecified(),
                    meterData.State.Value.LastSyncTime == default ? null as long? : meterData.State.Value.LastSyncTime.ToUnixTimeSecondsAsUnspecified(),
                    meterData.State.Value.TimeSyncType));

            return Task.FromResult(model);
        }
    }
}
