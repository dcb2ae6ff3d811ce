/*
 * A SignalR hub that relays a caller's message string to all connected clients. The client event
 * name matches the method's own name, and nothing is sent while Clients is null.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace ClientHubs
{
    internal class ClientHub : Hub
    {
        public async Task ClientChanged(string message)
        {
            if (Clients != null)
            {
                await Clients.All.SendAsync("ClientChanged", message);
            }
        }

        public async Task ConnectedClientsChanged(string message)
        {
            if (Clients != null)
            {
                await Clients.All.SendAsync("ConnectedClientsChanged", message);
            }
        }
    }
}
