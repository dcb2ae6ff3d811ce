/*
 * Forwards device update progress to ScefDeviceProgressHub, so IDeviceProgressNotificationService
 * callers reach the browser through SignalR. The hub sends a "Changed" message to Clients.Caller
 * and sends nothing while its Clients is null.
 */
using System;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.WebApp.Hubs;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Services.Scef;

namespace Syretec.LpWan.Configurator.WebApp.Services.Scef
{
    /// <summary>
    /// Сервис для оповещения об изменениях в процессе обновления устройства
    /// </summary>
    public class SignalRDeviceProgressNotificationService : IDeviceProgressNotificationService
    {
        private readonly ScefDeviceProgressHub _deviceProgressHub;

        public SignalRDeviceProgressNotificationService(ScefDeviceProgressHub deviceProgressHub)
        {
            // A null hub fails at construction rather than at the first notification.
            _deviceProgressHub = deviceProgressHub ?? throw new ArgumentNullException(nameof(deviceProgressHub));
        }

        public async Task ChangedAsync(DeviceProgress progress)
        {
            await _deviceProgressHub.ChangedAsync(progress);
        }
    }
}
