using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ClientRssiCallbacks;
using ClientStateCallbacks;
using ListenerAcceptCallbacks;
using SocketTransport;

namespace Hosting
{
    /// <summary>
    /// The TCP listener of one external port. Each device that connects is identified (by the
    /// authenticating handlers, or by its first line when there are none), offered to the
    /// connected handlers, which accept or decline it, and then held until the handler of its
    /// client takes it.
    /// </summary>
    internal class ClientHost : IDisposable
    {
        /// <summary>
        /// A connection accepted by all connected handlers and held until TakeClient hands it out.
        /// </summary>
        internal class Client
        {
            public SocketConnection Connection;
            public string Rssi;
            public string Address;
        }

        private readonly int port;
        private readonly List<ClientRssiHandler> authenticatingHandlers = new List<ClientRssiHandler>();
        private readonly List<ListenerAcceptCallback> connectedHandlers = new List<ListenerAcceptCallback>();
        private readonly List<ClientStateCallback> statusHandlers = new List<ClientStateCallback>();
        private readonly Dictionary<string, Client> clients = new Dictionary<string, Client>();
        private readonly HashSet<SocketConnection> identifying = new HashSet<SocketConnection>();
        private TcpListener listener;
        private bool isRunning;
        /// <summary>
        /// Read by the identification threads, which finish after Stop has returned.
        /// </summary>
        private volatile bool stopped;

        public ClientHost(int port)
        {
            this.port = port;
        }

        public int GetPort()
        {
            return port;
        }

        /// <summary>
        /// A running host skips identification: every device goes to the port's one client.
        /// </summary>
        public bool IsRunning()
        {
            return isRunning;
        }

        public void SetIsRunning(bool value)
        {
            isRunning = value;
        }

        public void AddAuthenticatingHandler(ClientRssiHandler handler)
        {
            lock (authenticatingHandlers) authenticatingHandlers.Add(handler);
        }

        public void AddClientConnectedHandler(ListenerAcceptCallback handler)
        {
            lock (connectedHandlers) connectedHandlers.Add(handler);
        }

        public void AddStatusChangedHandler(ClientStateCallback handler)
        {
            lock (statusHandlers) statusHandlers.Add(handler);
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            // The listener goes to the loop as its argument, so the loop keeps it after Stop nulls
            // the field. TcpListener.Stop makes AcceptSocket throw, which ends the loop.
            new Thread(AcceptLoop) { IsBackground = true }.Start(listener);
        }

        public void Stop()
        {
            // Set first, so an identification that finishes after this closes its connection
            // instead of storing it.
            stopped = true;
            listener?.Stop();
            listener = null;
            lock (identifying)
            {
                foreach (SocketConnection connection in identifying)
                    connection.CloseConnection(true);
            }
            lock (clients)
            {
                foreach (Client client in clients.Values)
                    client.Connection.CloseConnection(true);
                clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Hands the held connection of a client over to its handler; null when there is none.
        /// </summary>
        public Client TakeClient(string clientId)
        {
            lock (clients)
            {
                foreach (var pair in clients)
                {
                    // A running host hands out the first held client whatever clientId is asked
                    // for. Removing during the foreach is sound only because the method returns at
                    // once.
                    if (isRunning || pair.Key == clientId)
                    {
                        clients.Remove(pair.Key);
                        return pair.Value;
                    }
                }
            }
            return null;
        }

        public void RemoveClient(string clientId)
        {
            lock (clients)
            {
                // Dictionary.Remove throws on a null key, hence the check.
                if (clientId != null && clients.Remove(clientId, out Client client))
                    client.Connection.CloseConnection(true);
            }
        }

        private void AcceptLoop(object state)
        {
            var own = (TcpListener)state;
            while (true)
            {
                Socket socket;
                try
                {
                    socket = own.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                // One thread per device, so a slow identification never blocks accepting.
                new Thread(() => Identify(socket)) { IsBackground = true }.Start();
            }
        }

        private void Identify(Socket socket)
        {
            var connection = new SocketConnection(socket);
            lock (identifying) identifying.Add(connection);
            string address = (socket.RemoteEndPoint as IPEndPoint)?.Address.ToString();
            string clientId = null;
            string rssi = null;
            try
            {
                if (isRunning)
                {
                    // The address serves as the id, so two devices behind one address replace each
                    // other in Offer.
                    clientId = address;
                }
                else
                {
                    ClientRssiHandler[] handlers;
                    lock (authenticatingHandlers) handlers = authenticatingHandlers.ToArray();
                    foreach (ClientRssiHandler handler in handlers)
                    {
                        // The first handler giving a non-empty id wins. rssi is overwritten on
                        // each call, so it comes from the last handler that ran.
                        handler(this, connection, out clientId, out rssi);
                        if (!string.IsNullOrEmpty(clientId))
                            break;
                    }
                    if (handlers.Length == 0)
                        clientId = ReadLine(connection);
                }
            }
            catch (Exception)
            {
                // A handler that throws counts as a failed identification.
                clientId = null;
            }
            lock (identifying) identifying.Remove(connection);

            if (string.IsNullOrEmpty(clientId) || stopped)
            {
                connection.CloseConnection(true);
                return;
            }

            try
            {
                Offer(connection, clientId, rssi, address);
            }
            catch (Exception)
            {
                connection.CloseConnection(true);
            }
        }

        private void Offer(SocketConnection connection, string clientId, string rssi, string address)
        {
            ListenerAcceptCallback[] accepting;
            lock (connectedHandlers) accepting = connectedHandlers.ToArray();
            // Every connected handler must accept. The first one that declines closes the
            // connection, and the rest are not asked. With no handlers the device is accepted.
            foreach (ListenerAcceptCallback handler in accepting)
            {
                handler(this, clientId, rssi, connection, out bool accept);
                if (!accept)
                {
                    connection.CloseConnection(true);
                    return;
                }
            }

            ClientStateCallback[] changed;
            lock (statusHandlers) changed = statusHandlers.ToArray();
            // The status handlers run before the connection is stored, so a TakeClient made from
            // inside one of them finds nothing yet.
            foreach (ClientStateCallback handler in changed)
                handler(this, AuthState.Identified, clientId, address, rssi, connection);

            lock (clients)
            {
                // A reconnect under the same id closes the older held connection and replaces it.
                if (clients.Remove(clientId, out Client old))
                    old.Connection.CloseConnection(true);
                clients[clientId] = new Client { Connection = connection, Rssi = rssi, Address = address };
            }
        }

        /// <summary>
        /// The first line the device sends, within 20 seconds; null when none comes. A device
        /// without a handshake of its own sends its identifier this way.
        /// </summary>
        internal static string ReadLine(SocketConnection connection)
        {
            var text = new StringBuilder();
            var timer = System.Diagnostics.Stopwatch.StartNew();
            while (timer.ElapsedMilliseconds < 20000)
            {
                byte[] data = connection.Receive(500, false);
                if (data == null)
                    continue;
                text.Append(Encoding.ASCII.GetString(data));
                // Example: "1234\r\nAB" gives "1234". The bytes after the line end are not kept,
                // and an empty first line gives "", which Identify treats as no id.
                int end = text.ToString().IndexOfAny(new[] { '\r', '\n' });
                if (end >= 0)
                    return text.ToString(0, end).Trim();
            }
            return null;
        }
    }
}
