/*
 * Callback signature that takes only the TcpServer listener it concerns.
 */
namespace ServerListenerCallbacks
{
    internal delegate void ServerListenerCallback(ListenerApp.Sockets.TcpServer listener);
}
