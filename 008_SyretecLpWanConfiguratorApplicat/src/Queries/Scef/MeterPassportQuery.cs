/*
 * Returns the stored passport of one meter on a device, read from connection storage without
 * contacting the device. The handler resolves the device by id, finds the meter among the data
 * stored under the device's ExternalId, and converts the passport through
 * MeterPassportDto.FromPassport. The result is returned as a completed task.
 */
using MeterPassportDto = Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos.MeterPassportDto;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos;
using Syretec.LpWan.Configurator.Repository.Scef;
using System;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class MeterPassportQuery : IRequest<MeterPassportModel>
    {
        public int DeviceId { get; set; }

        public int MeterId { get; set; }
    }

    public class MeterPassportModel
    {
        public MeterPassportModel(int id, string serial, MeterPassportDto passport)
        {
            Id = id;
            Passport = passport;
            Serial = serial;
        }

        public int Id { get; private set; }

        public string Serial { get; private set; }

        public MeterPassportDto Passport { get; private set; }
    }

    public class MeterPassportHandler : IRequestHandler<MeterPassportQuery, MeterPassportModel>
    {
        /// <summary>
        /// This is the only dependency, and the constructor rejects null for it.
        /// </summary>
        private readonly IConnectionStorage _connectionStorage;

        public MeterPassportHandler(IConnectionStorage connectionStorage)
        {
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
        }

        /// <summary>
        /// Unknown device throws; unknown meter returns a model with null serial and passport. A
        /// known meter whose passport was not read yet returns its serial and a null passport.
        /// </summary>
        public Task<MeterPassportModel> Handle(MeterPassportQuery request, CancellationToken cancellationToken)
        {
            var deviceId = request.DeviceId;
            var device = _connectionStorage.GetDevice(deviceId);
            if (device == null)
            {
                // The device id is put into the message of a plain Exception.
                throw new Exception($"Device not found (Id = {deviceId}");
            }

            var metersData = _connectionStorage.GetMetersData(device.ExternalId);
            // Matching uses the first meter entry with the requested Id.
            var meterData = metersData.FirstOrDefault(md => md.Id == request.MeterId);
            if (meterData == null)
            {
                return Task.FromResult(new MeterPassportModel(request.MeterId, null, null));
            }

            // The id in the model is the requested one, which equals the matched entry's Id.
            var model = new MeterPassportModel(
                request.MeterId,
                meterData.Serial,
                meterData.Passport == null ? null : MeterPassportDto.FromPassport(meterData.Passport));

            return Task.FromResult(model);
        }
    }
}
