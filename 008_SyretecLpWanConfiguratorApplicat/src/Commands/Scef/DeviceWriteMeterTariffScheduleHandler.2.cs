/*
 * Writes a tariff schedule to one meter behind a device and then saves it in connection storage.
 * The request model is checked first, then the device and meter pair through the inherited
 * Validate, which also yields the Device used afterwards. The write runs inside DoActionAsync,
 * which hands the lambda a proxy service and a device instance. A failed write throws
 * MeterDataWriteException before the storage update, so storage changes only after a successful
 * write.
 */
using Device = Syretec.LpWan.Configurator.Domain.Scef.Device;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Exceptions.Scef;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Validation;
using Syretec.Channels.Nidd;
using MediatR;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;
using Syretec.Types.Log;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class DeviceWriteMeterTariffScheduleHandler : DeviceReadCommand, IRequestHandler<DeviceWriteMeterTariffScheduleCommand>
    {
        public DeviceWriteMeterTariffScheduleHandler(IConnectionStorage connectionStorage,
                                  IDeviceProxyServiceFactory deviceProxyServiceFactory,
                                  INotificationsListenerService notificationsListenerService,
                                  IOptions<ConnectionOptions> connectionOptions, 
                                  ILog log)
            : base(connectionStorage,
                   deviceProxyServiceFactory,
                   notificationsListenerService,
                   connectionOptions,
                   log)
        {
        }

        public async Task<Unit> Handle(DeviceWriteMeterTariffScheduleCommand r, CancellationToken cancellationToken)
        {
            var validationResult = r.Model.Validate();
            if (validationResult.HasErrors())
            {
                throw new ValidationException(validationResult);
            }

            var deviceId = r.Model.DeviceId;
            var meterNumber = r.Model.MeterId;
            // This inherited check covers the device id and meter number. The Device it outputs
            // supplies ExternalId for storage and is also passed on to DoActionAsync.
            var validation = Validate(deviceId, meterNumber, out Device device);
            if (validation.HasErrors())
            {
                throw new ValidationException(validation);
            }

            // The start time below is today's local calendar date at midnight. SpecifyKind
            // relabels it as UTC without converting it, so a local date at 00:00 becomes that same
            // date at 00:00 UTC.
            var password = r.Model.Password;
            /* На время старта установки */
            var startTime = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Utc);

            // The same extracted parameters are sent to the meter and later stored, so both
            // describe one schedule.
            var scheduleParams = r.Model.ExtractScheduleParams();
            await DoActionAsync(async (deviceProxyService, lDevice) =>
            {
                var startTimeStartRes = await deviceProxyService.WriteMeterTariffScheduleAsync(lDevice,
                                                                                               meterNumber,
                                                                                               password,
                                                                                               startTime,
                                                                                               scheduleParams);
                // The serial and meter date from this result are stored only when IsOk is true.
                // DateMeter is read with .Value, so a successful result must carry it.
                if (!startTimeStartRes.IsOk)
                {
                    throw new MeterDataWriteException("Тарифное распсание: " + startTimeStartRes.ErrorMessage);
                }

                // The schedule the meter accepted is kept in storage.
                _connectionStorage.UpdateMeterTariffSchedule(device.ExternalId,
                                                                meterNumber,
                                                                startTimeStartRes.Serial,
                                                                startTimeStartRes.DateMeter.Value,
                                                                scheduleParams);
            }, device);

            return Unit.Value;
        }
    }
}
