/*
 * Returns the stored load state and power limit of one meter on a device, read from connection
 * storage. The device is found by id, then the meter's data by id among that device's stored
 * meters. An unknown device throws, and an unknown meter yields a model with null serial and load
 * control. Each part of the result converts its read time with ToUnixTimeSeconds and its meter
 * time with ToUnixTimeSecondsAsUnspecified.
 */
using MeterLoadStateDto = Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos.MeterLoadStateDto;
using MeterPowerLimitDto = Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos.MeterPowerLimitDto;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos;
using Syretec.LpWan.Configurator.Repository.Scef;
using System;
using System.Linq;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class MeterLoadControlQuery : IRequest<MeterLoadControlModel>
    {
        public int DeviceId { get; set; }

        public int MeterId { get; set; }
    }

    public class MeterLoadControlModel
    {
        public MeterLoadControlModel(int id, string serial, MeterLoadControlDto loadControl)
        {
            Id = id;
            LoadControl = loadControl;
            Serial = serial;
        }

        /// <summary>
        /// The model's properties are getter-only, so they are fixed once the constructor runs.
        /// </summary>
        public int Id { get; }

        public string Serial { get; }

        public MeterLoadControlDto LoadControl { get; }
    }

    /// <summary>
    /// Despite its name, this handler serves MeterLoadControlQuery and returns both the load state
    /// and the power limit.
    /// </summary>
    public class MeterLoadStateHandler : IRequestHandler<MeterLoadControlQuery, MeterLoadControlModel>
    {
        private readonly IConnectionStorage _connectionStorage;

        public MeterLoadStateHandler(IConnectionStorage connectionStorage)
        {
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
        }

        public Task<MeterLoadControlModel> Handle(MeterLoadControlQuery request, CancellationToken cancellationToken)
        {
            var deviceId = request.DeviceId;
            var device = _connectionStorage.GetDevice(deviceId);
            if (device == null)
            {
                throw new Exception($"Device not found (Id = {deviceId}");
            }

            var metersData = _connectionStorage.GetMetersData(device.ExternalId);
            // The first meter entry whose Id equals the request's MeterId is taken.
            var meterData = metersData.FirstOrDefault(md => md.Id == request.MeterId);
            if (meterData == null)
            {
                // For an unknown meter the whole LoadControl is null.
                return Task.FromResult(new MeterLoadControlModel(request.MeterId, null, null));
            }

            // A known meter always gets a MeterLoadControlDto. Only its load state or power limit
            // is null, each one when that part was never stored.
            var model = new MeterLoadControlModel(
                request.MeterId,
                meterData.Serial,
                new MeterLoadControlDto(
                    meterData.LoadState is null ? null : new MeterLoadStateDto(
                        meterData.LoadState.DateRead.ToUnixTimeSeconds(),
                        meterData.LoadState.DateMeter.ToUnixTimeSecondsAsUnspecified(),
                        meterData.LoadState.Value),
                    meterData.PowerLimit is null ? null : new MeterPowerLimitDto(
                        meterData.PowerLimit.DateRead.ToUnixTimeSeconds(),
                        meterData.PowerLimit.DateMeter.ToUnixTimeSecondsAsUnspecified(),
                        meterData.PowerLimit.Value,
                        meterData.PowerLimit.Duration)));

            return Task.FromResult(model);
        }
    }
}
