/*
 * Writes a tariff schedule to one meter and caches the result in the connection storage. The
 * device and meter are validated first, and a failed check throws ValidationException before any
 * device call. The model's lists are converted to protocol parameters, and the write runs inside
 * the base class's DoActionAsync with the device proxy service and device it supplies. A failed
 * write throws MeterDataWriteException with the device's error message after a fixed label.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Syretec.Channels.Nidd;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Exceptions.Scef;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Validation;
using Syretec.Types.Log;
using MediatR;
using Microsoft.Extensions.Options;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{

    public class DeviceWriteMeterTariffScheduleHandler : DeviceReadCommand,
                                                    IRequestHandler<DeviceWriteMeterTariffScheduleCommand>
    {

        public DeviceWriteMeterTariffScheduleHandler(IConnectionStorage connectionStorage, IDeviceProxyServiceFactory deviceProxyServiceFactory, INotificationsListenerService notificationsListenerService, IOptions<ConnectionOptions> connectionOptions, ILog log)
           : base(connectionStorage, deviceProxyServiceFactory, notificationsListenerService, connectionOptions, log)
        {

        }

        public async Task<Unit> Handle(DeviceWriteMeterTariffScheduleCommand r, CancellationToken cancellationToken)
        {
            var deviceId = r.Model.DeviceId;
            var meterNumber = r.Model.MeterId;

            var validation = Validate(deviceId, meterNumber, out var externalDevice);
            if (validation.HasErrors())
            {
                throw new ValidationException(validation);
            }

            var externalId = externalDevice.ExternalId;

            // Built before the device call; Enumerable.Select throws ArgumentNullException on a
            // null source, so all four lists must be set.
            var @params = r.Model.ExtractScheduleParams();
            await DoActionAsync(async (deviceProxyService, device) =>
            {
                var result = await deviceProxyService.WriteMeterTariffScheduleAsync(device, meterNumber, @params);

                if(!result.IsOk)
                {
                    throw new MeterDataWriteException("Запись тарифного расписания: " + result.ErrorMessage);
                }

                // Caches the schedule carried in the write result, not @params, together with the
                // serial and meter date from the reply.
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
