/*
 * Callback signature that takes only the TcpServer it concerns.
 */
namespace ServerStartCallbacks
{
    internal delegate void ServerStartCallback(ListenerApp.Sockets.TcpServer server);
}
