/*
 * Callback signature whose handler must output both a client id and an rssi string for a host and
 * socket.
 */
using Syretec.ServerRouter;

namespace ClientRssiCallbacks
{
    internal delegate void ClientRssiHandler(Hosting.ClientHost listener, SocketTransport.SocketConnection socket, out string clientId, out string rssi);
}
