/*
 * Callback signature whose handler sets accept for a client id and rssi string on a given socket.
 */
using Syretec.ServerRouter;

namespace ListenerAcceptCallbacks
{
    internal delegate void ListenerAcceptCallback(Hosting.ClientHost listener, string clientId, string rssi, SocketTransport.SocketConnection socket, out bool accept);
}
