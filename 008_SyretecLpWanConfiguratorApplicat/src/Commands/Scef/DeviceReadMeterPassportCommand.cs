/*
 * Reads a meter's passport from the device and stores it in connection storage. Handle validates
 * the device id and meter number through the inherited Validate, then gives the inherited
 * DoActionAsync a callback that does the read and stores the passport under the device's external
 * id. DeviceReadMeterEnergyHandler sends this command through the mediator before an archive load
 * whenever storage has no passport for the meter.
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
    #region DeviceReadMeterPassportCommand
    public class DeviceReadMeterPassportCommand : IRequest
    {
        public DeviceReadMeterPassportModel Model { get; set; }
    }

    public class DeviceReadMeterPassportModel
    {
        public int DeviceId { get; set; }

        public byte MeterId { get; set; }
    }

    public class DeviceReadMeterPassportHandler : DeviceReadCommand, IRequestHandler<DeviceReadMeterPassportCommand>
    {


        public DeviceReadMeterPassportHandler(IConnectionStorage connectionStorage,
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

        public async Task<Unit> Handle(DeviceReadMeterPassportCommand r, System.Threading.CancellationToken cancellationToken)
        {
            int deviceId = r.Model.DeviceId;
            byte meterNumber = r.Model.MeterId;

            // Besides the errors, Validate yields the device whose external id keys the stored
            // passport.
            ValidationResult vr = Validate(deviceId, meterNumber, out Domain.Scef.Device externalDevice);

            if (vr.HasErrors())
            {
                throw new Exceptions.ValidationException(vr);
            }

            string externalId = externalDevice.ExternalId;

            await this.DoActionAsync(
                async (ds, dv) =>
                {
                    DeviceProxyMeterReadPassportResult proxyResult = await ds.ReadMeterPassportAsync(dv, meterNumber);

                    if (!proxyResult.IsOk)
                    {
                        // A failed read throws, so a caller waiting on this command through the
                        // mediator sees the exception too.
                        throw new MeterDataReadException($"Паспорт: {proxyResult.ErrorMessage}");
                    }

                    // Stores the serial and the meter's own timestamp with the passport; the
                    // energy handler reads this entry back to find archive numbers.
                    this._connectionStorage.UpdateMeterPassport(externalId, meterNumber, proxyResult.Serial, proxyResult.DateMeter.Value, proxyResult.Passport);

                }, externalDevice);
            return Unit.Value;
        }
    }
    #endregion
}
