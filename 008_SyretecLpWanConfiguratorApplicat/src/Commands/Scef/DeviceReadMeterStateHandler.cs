/*
 * Reads one meter's current state from a device and saves it to the connection storage. The device
 * and meter are validated first, and a failed check throws ValidationException before any device
 * call. The read runs through the base class's DoActionAsync, which hands the lambda a device
 * proxy service and device. A failed read throws MeterDataReadException with the device's error
 * message after a fixed label.
 */
using System;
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

    public class DeviceReadMeterStateHandler : DeviceReadCommand,
                                                IRequestHandler<DeviceReadMeterStateCommand>
    {

        public DeviceReadMeterStateHandler(IConnectionStorage connectionStorage, IDeviceProxyServiceFactory deviceProxyServiceFactory, INotificationsListenerService notificationsListenerService, IOptions<ConnectionOptions> connectionOptions, ILog log)
            : base(connectionStorage, deviceProxyServiceFactory, notificationsListenerService, connectionOptions, log)
        {

        }

        public async Task<Unit> Handle(DeviceReadMeterStateCommand r, CancellationToken cancellationToken)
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
                // Taken before the read, so the stored record gets both this start time and, from
                // DateTime.Now, the finish time.
                var dateReadStart = DateTimeOffset.Now;

                var result = await deviceProxyService.ReadMeterStatusAsync(device, meterNumber);

                if(!result.IsOk)
                {
                    throw new MeterDataReadException("Состояние: " + result.ErrorMessage);
                }

                // DateMeter and Params are unwrapped with .Value, so a successful result must
                // carry both.
                _connectionStorage.UpdateMeterState(externalId,
                    meterNumber,
                    result.Serial,
                    result.DateMeter.Value,
                    result.Params.Value,
                    dateReadStart,
                    DateTime.Now);

            }, externalDevice);

            return Unit.Value;
        }
    }
}
