using Syretec.LpWan.Configurator.Services;
using Microsoft.AspNetCore.SignalR;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.WebApp.Hubs
{
    /// <summary>
    /// Hub - сервис, обеспечивающий взаимодействие / коммуникации между клиентом и сервером в режиме реального времени
    /// Прогресс операции применения конфигурации
    /// </summary>
    public class ConfigurationApplyProgressHub : Hub
    {
        /// <summary>
        /// Метод клиентской JavaScript-функции 
        /// </summary>
        public async Task ChangedAsync(IEnumerable<ProgressOperation> operations)
        {
            // Clients is set only when SignalR invokes the hub for a connection; when the hub is
            // called directly from a service it may be null, and then nothing is sent.
            if (Clients != null)
            {
                // Only the calling connection receives the message, not every connected browser.
                await Clients.Caller.SendAsync("Changed", operations);
            }
        }
    }
}
