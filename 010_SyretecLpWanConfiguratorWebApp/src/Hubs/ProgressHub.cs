/*
 * SignalR hub that sends a list of progress operations back to the calling connection as a
 * "Changed" message.
 */
using Syretec.LpWan.Configurator.Services;
using Microsoft.AspNetCore.SignalR;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.WebApp.Hubs
{
    public class ProgressHub : Hub
    {

        public async Task ChangedAsync(IEnumerable<ProgressOperation> operations)
        {
            // Clients is null until SignalR assigns it, and in that case the send is skipped
            // without error.
            if (Clients != null)
                await Clients.Caller.SendAsync("Changed", operations);
        }
    }
}
