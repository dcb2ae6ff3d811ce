using Hosting;
using Network.Watchdog;
using R2Protocols;
using Resources;

namespace App.Messaging
{
    /// <summary>
    /// One R2 device on an external port shared by several local ports: each subscribed port
    /// is one more place where the polling software reaches the same device.
    /// </summary>
    internal class EventHub : ConnectionHandler
    {
        public EventHub(string identifier, ClientHost host)
            : base(identifier, host, new ConnectionWatchdog(identifier, false), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + identifier, true))
        {
        }

        public void Subscribe(int port, string password)
        {
            Listen(port);
        }
    }
}
