/*
 * A SignalR hub that relays a caller's status message to every connected client as StatusChanged.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace ModemHubs
{
    internal class StatusHub : Hub
    {
        public async Task StatusChanged(string message)
        {
            if (Clients != null)
            {
                await Clients.All.SendAsync("StatusChanged", message);
            }
        }
    }
}
