/*
 * Returns the stored instant values of one meter on a device, taken from connection storage
 * without calling the device. The handler finds the device by id, then the meter's data among
 * those stored under the device's ExternalId. An unknown device throws, and an unknown meter
 * yields a model with null serial and null values.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos;
using Syretec.LpWan.Configurator.Repository.Scef;
using System;
using System.Linq;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class MeterInstantValuesQuery : IRequest<MeterInstantValuesModel>
    {
        public int DeviceId { get; set; }

        public int MeterId { get; set; }
    }

    public class MeterInstantValuesModel
    {
        public MeterInstantValuesModel(int id, string serial, MeterInstantValuesDto instantValues)
        {
            Id = id;
            Instants = instantValues;
            Serial = serial;
        }

        public int Id { get; private set; }

        public string Serial { get; private set; }

        public MeterInstantValuesDto Instants { get; private set; }
    }

    public class MeterInstantValuesHandler : IRequestHandler<MeterInstantValuesQuery, MeterInstantValuesModel>
    {
        private readonly IConnectionStorage _connectionStorage;

        public MeterInstantValuesHandler(IConnectionStorage connectionStorage)
        {
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
        }

        /// <summary>
        /// The handler runs synchronously and wraps its result in an already completed task.
        /// </summary>
        public Task<MeterInstantValuesModel> Handle(MeterInstantValuesQuery request, CancellationToken cancellationToken)
        {
            var deviceId = request.DeviceId;
            var device = _connectionStorage.GetDevice(deviceId);
            if (device == null)
            {
                // A plain Exception is thrown here, not a ValidationException, so callers see a
                // generic failure.
                throw new Exception($"Device not found (Id = {deviceId}");
            }

            var metersData = _connectionStorage.GetMetersData(device.ExternalId);
            // FirstOrDefault takes the first entry with a matching Id, so if an id is repeated
            // only the first entry is used.
            var meterData = metersData.FirstOrDefault(md => md.Id == request.MeterId);
            if (meterData == null)
            {
                // The requested id is echoed back even though no meter matched it.
                return Task.FromResult(new MeterInstantValuesModel(request.MeterId, null, null));
            }

            // A known meter whose instant values were not read yet has none in its model.
            var model = new MeterInstantValuesModel(
                request.MeterId,
                meterData.Serial,
                meterData.Instants == null ? null : new MeterInstantValuesDto(
                    meterData.Instants.DateRead.ToUnixTimeSeconds(),
                    new MeterInstantValuesDto.ValuesDto(
                        meterData.Instants.DateMeter.ToUnixTimeSecondsAsUnspecified(),
                        MeterInstantValuesDto.ValuesDataDto.FromInstantValues(meterData.Instants.Values))));

            return Task.FromResult(model);
        }
    }
}
