/*
 * Callback signature for a ClientHost and socket; the handler must assign clientId as an out
 * value.
 */
namespace ClientConnectCallbacks
{
    internal delegate void ClientConnectCallback(Hosting.ClientHost server, SocketTransport.SocketConnection socket, out string clientId);
}
