using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Services.Scef;

namespace Syretec.LpWan.Configurator.WebApp.Hubs
{
    /// <summary>
    /// Hub - сервис, обеспечивающий взаимодействие / коммуникации между клиентом и сервером в режиме реального времени
    /// Прогресс операции обновления устройства
    /// </summary>
    public class ScefDeviceProgressHub : Hub
    {
        /// <summary>
        /// Метод клиентской JavaScript-функции 
        /// </summary>
        public async Task ChangedAsync(DeviceProgress progress)
        {
            // Clients is null when the hub is called outside a SignalR invocation, and then no
            // update is sent.
            if (Clients != null)
            {
                // Only the caller gets the update, so a browser that did not invoke the hub
                // receives nothing.
                await Clients.Caller.SendAsync("Changed", progress);
            }
        }
    }
}
