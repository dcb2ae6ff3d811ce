using static Syretec.LpWan.Configurator.Domain.Connection;
using Microsoft.AspNetCore.SignalR;
using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.WebApp.Hubs
{
    /// <summary>
    /// Hub - сервис, обеспечивающий взаимодействие / коммуникации между клиентом и сервером в режиме реального времени
    /// Обработка обрыва связи с WAN модулем
    /// </summary>
    public class ConnectionHub : Hub
    {
        /// <summary>
        /// Метод клиентской JavaScript-функции 
        /// </summary>
        public async Task ConnectionLost(ParamsModel connectionParams)
        {
            // Without a SignalR invocation Clients is null, and then the alert is silently
            // skipped.
            if (Clients != null)
            {
                // The browser listens under the name ConnectionLost; changing this string breaks
                // the client handler.
                await Clients.Caller.SendAsync("ConnectionLost", connectionParams);
            }
        }
    }
}
