/*
 * Callback signature that takes only the TcpServer it concerns.
 */
using Syretec.ServerRouter;

namespace ServerCallbacks
{
    internal delegate void ServerCallback(ListenerApp.Sockets.TcpServer server);
}
