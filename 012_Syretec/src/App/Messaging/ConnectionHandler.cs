using System.Collections.Generic;
using System.Threading;
using App.Content;
using Hosting;
using ListenerApp.Sockets;
using R2Protocols;
using SocketTransport;

namespace App.Messaging
{
    /// <summary>
    /// Bridges one device, taken from its external port's host, to the polling software on a
    /// local port. The device side speaks the device's protocol and the local side the local
    /// one; both read and write through IR2Protocol, which frames, counts and watches the link.
    /// </summary>
    internal class ConnectionHandler : ContentNode
    {
        private readonly ClientHost host;
        private readonly IR2Protocol deviceProtocol;
        private readonly IR2Protocol localProtocol;
        protected readonly List<TcpServer> servers = new List<TcpServer>();
        private int port;
        private Thread worker;
        private volatile bool stopping;

        /// <summary>
        /// Opens its first local port at once; the protected constructor leaves opening ports to
        /// the caller.
        /// </summary>
        public ConnectionHandler(int port, string identifier, ClientHost host, IR2Protocol deviceProtocol, IR2Protocol localProtocol)
            : this(identifier, host, deviceProtocol, localProtocol)
        {
            Listen(port);
        }

        protected ConnectionHandler(string identifier, ClientHost host, IR2Protocol deviceProtocol, IR2Protocol localProtocol)
        {
            this.host = host;
            this.deviceProtocol = deviceProtocol;
            this.localProtocol = localProtocol;
            SetLabel(identifier);
        }

        /// <summary>
        /// Opens one more local port; the first one opened is the handler's port.
        /// </summary>
        protected void Listen(int localPort)
        {
            // A server that fails to start is not kept and is passed to Orientation instead. Even
            // then, port is taken from the first call.
            var server = new TcpServer(localPort);
            if (server.Start())
                lock (servers) servers.Add(server);
            else
                Orientation?.Invoke(server);
            if (port == 0)
                port = localPort;
        }

        public override int GetPort()
        {
            return port;
        }

        public override int GetHostPort()
        {
            return host.GetPort();
        }

        public override bool IsReady()
        {
            lock (servers) return servers.Count > 0;
        }

        /// <summary>
        /// The worker thread is started only once; later calls reset both protocols under the
        /// running loop.
        /// </summary>
        public override void Reset()
        {
            deviceProtocol.SubscribeReceivedByteCount((p, count) => Margin?.Invoke(port, count));
            deviceProtocol.SubscribeByteCount((p, count) => Padding?.Invoke(port, count));
            deviceProtocol.Reset();
            localProtocol.Reset();
            if (worker == null)
            {
                worker = new Thread(Run) { IsBackground = true };
                worker.Start();
            }
        }

        public override void Refresh()
        {
            // The flag is set first so the loop ends. The servers are then closed, and the worker
            // gets up to two seconds to close its connections. RemoveClient runs even if that wait
            // times out.
            stopping = true;
            lock (servers)
            {
                foreach (TcpServer server in servers)
                    server.Stop();
                servers.Clear();
            }
            worker?.Join(2000);
            host.RemoveClient(GetLabel());
        }

        private void Run()
        {
            SocketConnection device = null;
            SocketConnection local = null;
            EClientState shown = EClientState.None;
            // A handler whose local port could not be opened takes no device and stays as it was
            // reported (Stopped).
            if (IsReady())
                Author?.Invoke(port, null, null);
            while (!stopping)
            {
                bool idle = true;
                // A device is taken only while a local port is open. If a local client is already
                // attached, ReceiveFrame runs at once on the new device.
                if (device == null && IsReady())
                {
                    ClientHost.Client client = host.TakeClient(GetLabel());
                    if (client != null)
                    {
                        device = client.Connection;
                        deviceProtocol.Reset();
                        Summary?.Invoke(port, client.Rssi, client.Address);
                        shown = EClientState.Connected;
                        if (local != null)
                            deviceProtocol.ReceiveFrame(ref device);
                    }
                }
                if (local == null)
                {
                    TcpServer[] open;
                    lock (servers) open = servers.ToArray();
                    foreach (TcpServer server in open)
                    {
                        // Only one local client is served at a time: the first server whose Accept
                        // returns a connection.
                        local = server.Accept();
                        if (local == null)
                            continue;
                        localProtocol.Reset();
                        if (device != null)
                            deviceProtocol.ReceiveFrame(ref device);
                        break;
                    }
                }
                if (device != null)
                {
                    // Device data read while no local client is attached is dropped. The protocol
                    // calls take connections by ref, so each connection is re-checked before
                    // further use.
                    byte[] data = deviceProtocol.ReadData(ref device);
                    if (data != null && local != null)
                    {
                        localProtocol.SendData(ref local, data);
                        idle = false;
                    }
                    if (device != null)
                        deviceProtocol.Check(ref device);
                }
                if (local != null)
                {
                    byte[] data = localProtocol.ReadData(ref local);
                    if (data != null && device != null)
                    {
                        deviceProtocol.SendData(ref device, data);
                        idle = false;
                    }
                    if (local != null)
                        localProtocol.Check(ref local);
                    // Runs only in the pass where the local client has just been lost.
                    if (local == null && device != null)
                        deviceProtocol.ProcessClient(ref device);
                }
                // Waiting means no device, Connected means a device only, and Transmitting means
                // both. Author, Summary and Caption are invoked only when this state changes.
                EClientState state = device == null ? EClientState.Waiting : local == null ? EClientState.Connected : EClientState.Transmitting;
                if (state != shown && IsReady())
                {
                    if (state == EClientState.Waiting)
                        Author?.Invoke(port, null, null);
                    else if (state == EClientState.Connected)
                        Summary?.Invoke(port, null, null);
                    else
                        Caption?.Invoke(port, null, null);
                    shown = state;
                }
                // Sleeps 5 ms only when nothing was forwarded, so traffic flows without pause.
                if (idle)
                    Thread.Sleep(5);
            }
            // The worker closes both connections itself once Refresh sets stopping.
            device?.CloseConnection(true);
            local?.CloseConnection(true);
        }

        private enum EClientState
        {
            None,
            Waiting,
            Connected,
            Transmitting
        }
    }
}
