/*
 * Handler signature that takes only the TcpServer it concerns.
 */
using Syretec.ServerRouter;

namespace ServerHandlers
{
    internal delegate void ServerHandler(ListenerApp.Sockets.TcpServer server);
}
