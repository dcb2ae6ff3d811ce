/*
 * Callback signature that takes only the TcpServer it concerns.
 */
using Syretec.ServerRouter;

namespace ListenerHandlers
{
    internal delegate void ListenerHandler(ListenerApp.Sockets.TcpServer listener);
}
