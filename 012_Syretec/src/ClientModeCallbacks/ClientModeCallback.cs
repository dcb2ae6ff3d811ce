/*
 * Callback signature carrying a host, an AuthState mode, client id and info, and the socket.
 */
namespace ClientModeCallbacks
{
    internal delegate void ClientModeCallback(Hosting.ClientHost server, AuthState mode, string clientId, string clientInfo, SocketTransport.SocketConnection socket);
}
