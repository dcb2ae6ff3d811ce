/*
 * Callback signature passing a host, AuthState mode, client id, client info, rssi string and
 * socket.
 */
using Syretec.ServerRouter;

namespace ClientStateCallbacks
{
    internal delegate void ClientStateCallback(Hosting.ClientHost listener, AuthState mode, string clientId, string clientInfo, string rssi, SocketTransport.SocketConnection socket);
}
