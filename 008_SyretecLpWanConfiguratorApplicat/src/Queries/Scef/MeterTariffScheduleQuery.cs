/*
 * Returns the stored tariff schedule of one meter on a device, read from connection storage. The
 * handler finds the device by id, then the meter by id among that device's stored data. It builds
 * the DTO from the schedule's read time, meter time and converted value. An unknown device throws,
 * while an unknown meter or a missing schedule gives nulls in the model.
 */
using MeterTariffScheduleDto = Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos.MeterTariffScheduleDto;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos;
using Syretec.LpWan.Configurator.Repository.Scef;
using System;
using System.Linq;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class MeterTariffScheduleQuery : IRequest<MeterTariffScheduleModel>
    {
        public int DeviceId { get; set; }

        public int MeterId { get; set; }
    }

    public class MeterTariffScheduleModel
    {
        public MeterTariffScheduleModel(int id, string serial, MeterTariffScheduleDto tariffSchedule)
        {
            Id = id;
            TariffSchedule = tariffSchedule;
            Serial = serial;
        }

        public int Id { get; }

        public string Serial { get; }

        public MeterTariffScheduleDto TariffSchedule { get; }
    }

    public class MeterTariffScheduleHandler : IRequestHandler<MeterTariffScheduleQuery, MeterTariffScheduleModel>
    {
        /// <summary>
        /// Every lookup in Handle goes through this storage.
        /// </summary>
        private readonly IConnectionStorage _connectionStorage;

        public MeterTariffScheduleHandler(IConnectionStorage connectionStorage)
        {
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
        }

        /// <summary>
        /// Unknown device throws; unknown meter returns a model with null serial and schedule. A
        /// known meter with no stored schedule returns its serial and a null schedule.
        /// </summary>
        public Task<MeterTariffScheduleModel> Handle(MeterTariffScheduleQuery request, CancellationToken cancellationToken)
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
                return Task.FromResult(new MeterTariffScheduleModel(request.MeterId, null, null));
            }

            // The whole stored schedule object goes to ValueDto.FromMeterTariffSchedule, while its
            // two times are converted here.
            var model = new MeterTariffScheduleModel(
                request.MeterId,
                meterData.Serial,
                meterData.TariffSchdule == null ? null : new MeterTariffScheduleDto(
                    meterData.TariffSchdule.DateRead.ToUnixTimeSeconds(),
                    meterData.TariffSchdule.DateMeter.ToUnixTimeSecondsAsUnspecified(),
                    MeterTariffScheduleDto.ValueDto.FromMeterTariffSchedule(meterData.TariffSchdule)));

            return Task.FromResult(model);
        }
    }
}
