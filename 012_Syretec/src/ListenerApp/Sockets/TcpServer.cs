using System.Net;
using System.Net.Sockets;
using SocketTransport;

namespace ListenerApp.Sockets
{
    /// <summary>
    /// Listener of one local port, where the polling software connects to reach a device.
    /// </summary>
    internal class TcpServer
    {
        private readonly int port;
        private TcpListener listener;

        public TcpServer(int port)
        {
            this.port = port;
        }

        public int GetPort()
        {
            return port;
        }

        /// <summary>
        /// Opens the port; false when it cannot be opened (for example, already in use).
        /// </summary>
        public bool Start()
        {
            try
            {
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                return true;
            }
            catch (SocketException)
            {
                listener = null;
                return false;
            }
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
        }

        /// <summary>
        /// Returns a waiting client, or null when none is waiting.
        /// </summary>
        public SocketConnection Accept()
        {
            if (listener == null || !listener.Pending())
            {
                return null;
            }
            return new SocketConnection(listener.AcceptSocket());
        }
    }
}
