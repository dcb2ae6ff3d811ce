/*
 * Callback signature whose handler decides, through the out accept flag, whether to take the
 * client id on this socket.
 */
using Syretec.ServerRouter;

namespace ConnectAcceptCallbacks
{
    internal delegate void ConnectAcceptCallback(Hosting.ClientHost server, string clientId, SocketTransport.SocketConnection socket, out bool accept);
}
