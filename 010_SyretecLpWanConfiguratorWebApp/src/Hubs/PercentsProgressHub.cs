using Syretec.LpWan.Configurator.Services;
using Microsoft.AspNetCore.SignalR;
using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.WebApp.Hubs
{
    /// <summary>
    /// Hub - сервис, обеспечивающий взаимодействие / коммуникации между клиентом и сервером в режиме реального времени
    /// Прогресс операции в процентах
    /// </summary>
    public class PercentsProgressHub : Hub
    {
        /// <summary>
        /// Метод клиентской JavaScript-функции 
        /// </summary>
        public async Task ChangedAsync(PercentProgress progress)
        {
            // Clients is null when the hub is called outside a SignalR invocation; sending is
            // skipped then.
            if (Clients != null)
            {
                // This shares the name Changed with the other hubs; clients tell them apart by hub
                // connection.
                await Clients.Caller.SendAsync("Changed", progress);
            }
        }
    }
}
