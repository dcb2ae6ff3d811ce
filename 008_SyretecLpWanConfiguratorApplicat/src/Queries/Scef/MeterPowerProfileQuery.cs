/*
 * Builds a power profile for one meter over a time range from the archive held in connection
 * storage. The device is found by id and the meter's data by id among that device's meters. The
 * archive is then fetched by the device's ExternalId, the meter id and the range. Unlike the other
 * per-meter queries, an unknown meter and an empty archive both throw instead of returning a model
 * with nulls.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.ValueObjects;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class MeterPowerProfileQuery : IRequest<MeterPowerProfileModel>
    {
        public int DeviceId { get; set; }

        /// <summary>
        /// MeterId is a byte, so meter ids run from 0 to 255.
        /// </summary>
        public byte MeterId { get; set; }

        public int DateFrom { get; set; }

        public int DateTo { get; set; }
    }

    public class MeterPowerProfileModel
    {
        public MeterPowerProfileModel(int id, string serial, MeterPowerProfileDto powerProfile)
        {
            Id = id;
            Serial = serial;
            PowerProfile = powerProfile;
        }

        public int Id { get; private set; }

        public string Serial { get; private set; }

        public MeterPowerProfileDto PowerProfile { get; private set; }
    }

    public class MeterPowerProfileHandler : IRequestHandler<MeterPowerProfileQuery, MeterPowerProfileModel>
    {
        private readonly IConnectionStorage _connectionStorage;

        public MeterPowerProfileHandler(IConnectionStorage connectionStorage)
        {
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
        }

        public Task<MeterPowerProfileModel> Handle(MeterPowerProfileQuery request, CancellationToken cancellationToken)
        {
            var deviceId = request.DeviceId;
            var device = _connectionStorage.GetDevice(deviceId);
            if (device == null)
            {
                // The device id is put into the message of a plain Exception.
                throw new Exception($"Device not found (Id = {deviceId})");
            }

            var metersData = _connectionStorage.GetMetersData(device.ExternalId);
            var meterData = metersData.FirstOrDefault(md => md.Id == request.MeterId);
            if (meterData == null)
            {
                // This check is stricter than the other per-meter handlers, which return a
                // null-filled model here.
                throw new Exception($"Device meter data not found (Id = {deviceId}, MeterId = {request.MeterId})");
            }

            // The bounds are read as UTC from Unix seconds, so 86400 becomes 1970-01-02 00:00 UTC.
            var dateFrom = DateTimeOffset.FromUnixTimeSeconds(request.DateFrom).UtcDateTime;
            var dateTo = DateTimeOffset.FromUnixTimeSeconds(request.DateTo).UtcDateTime;

            var profileArchive = _connectionStorage.GetMeterPowerProfileArchive(device.ExternalId, request.MeterId,
                new DateRange(dateFrom, dateTo));

            // An empty archive for the range fails the whole query, so callers never get a profile
            // with no entries.
            if (!profileArchive.Any())
            {
                // The message gives both bounds as short dates formatted by the current culture.
                throw new Exception($"В архиве прифилей не найдены данные за период с {dateFrom.ToShortDateString()} по {dateTo.ToShortDateString()}");
            }

            // meterData.Id equals request.MeterId because of the match above. The params echo the
            // request's raw Unix-second bounds.
            var model = new MeterPowerProfileModel(
                meterData.Id,
                meterData.Serial,
                MeterPowerProfileDto.FromPowerProfileArchive(
                    profileArchive,
                    new MeterPowerProfileDto.ParamsDto(request.DateFrom, request.DateTo)));

            return Task.FromResult(model);
        }
    }
}
