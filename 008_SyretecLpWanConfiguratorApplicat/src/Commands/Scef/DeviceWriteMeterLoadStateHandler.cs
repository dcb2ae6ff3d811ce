/*
 * Writes a meter's load state to a device and records it in the connection storage. Request fields
 * are checked first, then the device and meter; either check failing throws ValidationException
 * before any device call. The write runs inside the base class's DoActionAsync with the password
 * and the requested state. A failed write throws MeterDataWriteException with the device's error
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

    public class DeviceWriteMeterLoadStateHandler : DeviceReadCommand,
                                                    IRequestHandler<DeviceWriteMeterLoadStateCommand>
    {

        public DeviceWriteMeterLoadStateHandler(IConnectionStorage connectionStorage, IDeviceProxyServiceFactory deviceProxyServiceFactory, INotificationsListenerService notificationsListenerService, IOptions<ConnectionOptions> connectionOptions, ILog log)
           : base(connectionStorage, deviceProxyServiceFactory, notificationsListenerService, connectionOptions, log)
        {

        }

        public async Task<Unit> Handle(DeviceWriteMeterLoadStateCommand r, CancellationToken cancellationToken)
        {
            // Both missing Value and null Password add a Required error, and all collected errors
            // are thrown together.
            var modelValidation = new ValidationResult();
            if (!r.Model.Value.HasValue)
            {
                modelValidation.Add(nameof(r.Model.Value), "Required");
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
            // Safe to unwrap here because a missing Value was rejected above.
            var loadState = r.Model.Value.Value;

            await DoActionAsync(async (deviceProxyService, device) =>
            {
                var result = await deviceProxyService.WriteMeterLoadStateAsync(device, meterNumber, password, loadState);

                if (!result.IsOk)
                {
                    throw new MeterDataWriteException("Управление нагрузкой: " + result.ErrorMessage);
                }

                // Stores the requested loadState rather than a value read back, along with the
                // serial and meter date from the reply.
                _connectionStorage.UpdateMeterLoadState(externalId,
                    meterNumber,
                    result.Serial,
                    result.DateMeter.Value,
                    loadState);

            }, externalDevice);

            return Unit.Value;
        }
    }
}
