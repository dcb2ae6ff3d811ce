/*
 * Callback signature passing a TcpServer together with one SocketConnection.
 */
namespace ListenerSocketCallbacks
{
    internal delegate void ListenerSocketCallback(ListenerApp.Sockets.TcpServer listener, SocketTransport.SocketConnection socket);
}
