/*
 * Reads a meter's power limit and its duration from the device and stores them in connection
 * storage. Handle validates the device id and meter number through the inherited Validate and
 * throws all errors as one ValidationException. It then gives the inherited DoActionAsync a
 * callback that does the read and stores the result under the device's external id. No stored
 * value is checked before the read.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.Channels.Nidd;
using Microsoft.Extensions.Options;
using Syretec.LpWan.Configurator.Options;
using Syretec.Types.Log;
using Syretec.LpWan.Configurator.Validation;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Exceptions.Scef;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    #region DeviceReadMeterPowerLimitCommand
    public class DeviceReadMeterPowerLimitCommand : IRequest
    {
        public DeviceReadMeterPowerLimitModel Model { get; set; }
    }

    public class DeviceReadMeterPowerLimitModel
    {
        public int DeviceId { get; set; }

        public byte MeterId { get; set; }
    }

    public class DeviceReadMeterPowerLimitHandler : DeviceReadCommand, IRequestHandler<DeviceReadMeterPowerLimitCommand>
    {


        public DeviceReadMeterPowerLimitHandler(IConnectionStorage connectionStorage,
            IDeviceProxyServiceFactory deviceProxyServiceFactory,
            INotificationsListenerService notificationsListenerService,
            IOptions<ConnectionOptions> connectionOptions,
            ILog log)
            :base(
                 connectionStorage,
                deviceProxyServiceFactory,
                notificationsListenerService,
                connectionOptions,
                log)
        {

        }

        public async Task<Unit> Handle(DeviceReadMeterPowerLimitCommand r, System.Threading.CancellationToken cancellationToken)
        {
            int deviceId = r.Model.DeviceId;
            byte meterNumber = r.Model.MeterId;

            // Besides the errors, Validate yields the device whose external id keys the stored
            // limit.
            ValidationResult vr = Validate(deviceId, meterNumber, out Domain.Scef.Device externalDevice);

            if (vr.HasErrors())
            {
                throw new Exceptions.ValidationException(vr);
            }

            string externalId = externalDevice.ExternalId;

            await this.DoActionAsync(
                async (ds, dv) =>
                {
                    DeviceProxyMeterReadPowerLimitResult proxyResult = await ds.ReadMeterPowerLimitAsync(dv, meterNumber);

                    if (!proxyResult.IsOk)
                    {
                        // A failed read throws and leaves the previously stored limit in place.
                        throw new MeterDataReadException($"Ограничение мощности: {proxyResult.ErrorMessage}");
                    }

                    // Stores the serial, the meter's own timestamp, the limit value and its
                    // duration together for this meter number.
                    this._connectionStorage.UpdateMeterPowerLimit(externalId, meterNumber, proxyResult.Serial, proxyResult.DateMeter.Value, proxyResult.Value.Value, proxyResult.Duration.Value);

                }, externalDevice);
            return Unit.Value;
        }
    }
    #endregion
}
