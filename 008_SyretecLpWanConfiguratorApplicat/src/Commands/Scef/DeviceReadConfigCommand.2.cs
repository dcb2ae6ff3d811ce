/*
 * Reads a device's configuration parameters through its proxy and stores them in connection
 * storage under the device's external id. The handler stops early if there is no connection, if
 * the external id is blank, or if storage holds no device for that id. It then hands a local
 * callback to the inherited DoActionAsync, which calls it with a proxy service and the device.
 */
using Device = Syretec.LpWan.Configurator.Domain.Scef.Device;
using System;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.Channels.Nidd;
using Microsoft.Extensions.Options;
using Syretec.LpWan.Configurator.Options;
using Syretec.Types.Log;
using Syretec.LpWan.Configurator.Validation;
using Syretec.LpWan.Configurator.Exceptions;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class DeviceReadConfigCommand: IRequest
    {
        public DeviceReadConfigCommandModel Model { get; set; }
    }

    public class DeviceReadConfigHandler : DeviceReadCommand, IRequestHandler<DeviceReadConfigCommand>
    {
        public DeviceReadConfigHandler(IConnectionStorage connectionStorage,
            IDeviceProxyServiceFactory deviceProxyServiceFactory,
            IOptions<ConnectionOptions> connectionOptions,        
            INotificationsListenerService notificationsListenerService,
            ILog log)
            :base(
                 connectionStorage,
                deviceProxyServiceFactory,
                notificationsListenerService,
                connectionOptions,
                log)
        {

        }


        public async Task<Unit> Handle(DeviceReadConfigCommand r, System.Threading.CancellationToken cancellationToken)
        {
            // Checked first, so no lookup or device traffic happens while disconnected.
            if (!_connectionStorage.IsConnected())
            {
                throw new InvalidOperationException("Подключение не выполнено");
            }

            // An id made only of whitespace counts as missing and is reported against the
            // ExternalId field.
            if (string.IsNullOrWhiteSpace(r.Model.ExternalId)) throw new Exceptions.ValidationException(nameof(r.Model.ExternalId), "Required");

            string externalId = r.Model.ExternalId;

            Device externalDevice = _connectionStorage.GetDevice(externalId);
            // A null result means storage has no device with this id; this raises a plain
            // Exception, not a validation error.
            if (externalDevice == null)
            {
                throw new Exception($"Device not found (externalId = {externalId})");
            }

            // Runs once the base class has a proxy for the device; a failed read throws and
            // leaves the stored configuration unchanged.
            async Task OnDevice(DeviceProxyService deviceProxyService, IDevice device)
            {
                DeviceProxyReadParamsResult proxyResult = await deviceProxyService.ReadParamsAsync(device);

                if (!proxyResult.IsOk)
                {
                    throw new Exception("Конфигурация: " + proxyResult.ErrorMessage);
                }

                // The stored configuration is overwritten only after a successful read, keyed by
                // the external id captured from the handler.
                _connectionStorage.UpdateDeviceConfig(externalId, proxyResult.ConfigParams);
            };

            await DoActionAsync(OnDevice, externalDevice);
            return Unit.Value;
        }
    }

    public class DeviceReadConfigCommandModel
    {
        public string ExternalId { get; set; }
    }
}
