/*
 * Reads a meter's load state from the device and stores it in connection storage. Handle validates
 * the device id and meter number through the inherited Validate and throws all errors as one
 * ValidationException. It then gives the inherited DoActionAsync a callback that does the read and
 * stores the result under the device's external id. No stored value is checked before the read.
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
    #region DeviceReadMeterLoadStateCommand
    public class DeviceReadMeterLoadStateCommand : IRequest
    {
        public DeviceReadMeterLoadStateModel Model { get; set; }
    }

    public class DeviceReadMeterLoadStateModel
    {
        public int DeviceId { get; set; }

        public byte MeterId { get; set; }
    }

    public class DeviceReadMeterLoadStateHandler : DeviceReadCommand, IRequestHandler<DeviceReadMeterLoadStateCommand>
    {


        public DeviceReadMeterLoadStateHandler(IConnectionStorage connectionStorage,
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

        public async Task<Unit> Handle(DeviceReadMeterLoadStateCommand r, System.Threading.CancellationToken cancellationToken)
        {
            int deviceId = r.Model.DeviceId;
            byte meterNumber = r.Model.MeterId;

            // Besides the errors, Validate yields the device whose external id keys the stored
            // state.
            ValidationResult vr = Validate(deviceId, meterNumber, out Domain.Scef.Device externalDevice);

            if (vr.HasErrors())
            {
                throw new Exceptions.ValidationException(vr);
            }

            string externalId = externalDevice.ExternalId;

            await this.DoActionAsync(
                async (ds, dv) =>
                {
                    DeviceProxyMeterReadLoadStateResult proxyResult = await ds.ReadMeterLoadStateAsync(dv, meterNumber);

                    if (!proxyResult.IsOk)
                    {
                        // A failed read throws and leaves the previously stored load state in
                        // place.
                        throw new MeterDataReadException($"Состояние нагрузки (ручное управление нагрузкой): {proxyResult.ErrorMessage}");
                    }

                    // Stores the serial, the meter's own timestamp and the load state together for
                    // this meter number.
                    this._connectionStorage.UpdateMeterLoadState(externalId, meterNumber, proxyResult.Serial, proxyResult.DateMeter.Value, proxyResult.LoadState.Value);

                }, externalDevice);
            return Unit.Value;
        }
    }
    #endregion
}
