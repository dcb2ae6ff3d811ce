/*
 * Reads the tariff schedule from one meter on a device and saves it to the connection storage. The
 * device and meter are validated first, and a failed check throws ValidationException before any
 * device call. The read runs inside the base class's DoActionAsync, which supplies the device
 * proxy service and device for the validated external device. A failed read throws
 * MeterDataReadException with the device's error message after a fixed label; on success the
 * schedule is stored together with the meter serial and its date.
 */
using System.Threading;
using System.Threading.Tasks;
using Syretec.Channels.Nidd;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Exceptions.Scef;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.Types.Log;
using MediatR;
using Microsoft.Extensions.Options;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{

    public class DeviceReadMeterTariffScheduleHandler : DeviceReadCommand,
                                                        IRequestHandler<DeviceReadMeterTariffScheduleCommand>
    {

        public DeviceReadMeterTariffScheduleHandler(IConnectionStorage connectionStorage, IDeviceProxyServiceFactory deviceProxyServiceFactory, INotificationsListenerService notificationsListenerService, IOptions<ConnectionOptions> connectionOptions, ILog log)
             : base(connectionStorage, deviceProxyServiceFactory, notificationsListenerService, connectionOptions, log)
        {

        }

        public async Task<Unit> Handle(DeviceReadMeterTariffScheduleCommand r, CancellationToken cancellationToken)
        {
            var deviceId = r.Model.DeviceId;
            var meterNumber = r.Model.MeterId;

            var validation = Validate(deviceId, meterNumber, out var externalDevice);
            if (validation.HasErrors())
            {
                throw new ValidationException(validation);
            }

            var externalId = externalDevice.ExternalId;

            await DoActionAsync(async (deviceProxyService, device) =>
            {
                var result = await deviceProxyService.ReadMeterTariffScheduleAsync(device, meterNumber);

                if (!result.IsOk)
                {
                    throw new MeterDataReadException("Тарифное расписание: " + result.ErrorMessage);
                }

                // Serial, the meter's date and the schedule itself all come from the reply;
                // DateMeter and Value are unwrapped with .Value, so a successful result must carry
                // both.
                _connectionStorage.UpdateMeterTariffSchedule(externalId,
                                                                meterNumber,
                                                                result.Serial,
                                                                result.DateMeter.Value,
                                                                result.Value.Value);

            }, externalDevice);

            return Unit.Value;
        }
    }
}
