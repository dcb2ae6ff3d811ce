/*
 * Writes a power limit to a meter and records it in the connection storage. Request fields are
 * checked first, then the device and meter; either check failing throws ValidationException before
 * any device call. The write runs inside the base class's DoActionAsync with the password, limit
 * and optional duration. A failed write throws MeterDataWriteException with the device's error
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
using Syretec.LpWan.Configurator.Validation;
using Syretec.Types.Log;
using MediatR;
using Microsoft.Extensions.Options;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef 
{ 

    public class DeviceWriteMeterPowerLimitHandler : DeviceReadCommand, 
                                                        IRequestHandler<DeviceWriteMeterPowerLimitCommand>
    { 

        public DeviceWriteMeterPowerLimitHandler(IConnectionStorage connectionStorage, IDeviceProxyServiceFactory deviceProxyServiceFactory, INotificationsListenerService notificationsListenerService, IOptions<ConnectionOptions> connectionOptions, ILog log)
            : base(connectionStorage, deviceProxyServiceFactory, notificationsListenerService, connectionOptions, log)
        {

        }

        public async Task<Unit> Handle(DeviceWriteMeterPowerLimitCommand r, CancellationToken cancellationToken) 
        { 
            var modelValidation = new ValidationResult();
            // Value is always required; Duration is required only when Value is above zero, and is
            // not checked when Value is missing.
            if (!r.Model.Value.HasValue)
            {
                modelValidation.Add(nameof(r.Model.Value), "Required");
            }
            else if (r.Model.Value > 0 && !r.Model.Duration.HasValue)
            {
                modelValidation.Add(nameof(r.Model.Duration), "Required");
            }
            if (r.Model.Password == null)
            {
                modelValidation.Add(nameof(r.Model.Password), "Required");
            }
            if (modelValidation.HasErrors())
            {
                throw new ValidationException(modelValidation);
            }

            var deviceId = r.Model.DeviceId;
            var meterNumber = r.Model.MeterId;

            var validation = Validate(deviceId, meterNumber, out var externalDevice);
            if (validation.HasErrors())
            {
                throw new ValidationException(validation);
            }

            var externalId = externalDevice.ExternalId;

            var password = r.Model.Password;
            var value = r.Model.Value.Value;
            // Value 0 sends no duration and stores 0; Value 100 with Duration 15 sends and stores
            // 15, while Value 0 with Duration 15 still sends null and stores 0.
            ushort? duration = null;

            if (value > 0)
            {
                duration = r.Model.Duration.Value;
            }

            await DoActionAsync(async (deviceProxyService, device) =>
            {
                var result = await deviceProxyService.WriteMeterPowerLimitAsync(device, meterNumber, password, value, duration);

                if (!result.IsOk)
                {
                    throw new MeterDataWriteException("Ограничение мощности: " + result.ErrorMessage);
                }

                // Stores the requested value and duration, with null duration written as 0, plus
                // the serial and meter date from the reply.
                _connectionStorage.UpdateMeterPowerLimit(externalId,
                    meterNumber,
                    result.Serial,
                    result.DateMeter.Value,
                    value,
                    duration ?? 0);

            }, externalDevice);

            return Unit.Value;
        } 
    } 
}
