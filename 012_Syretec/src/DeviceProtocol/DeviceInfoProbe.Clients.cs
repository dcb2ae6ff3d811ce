using System;
using System.Net;
using System.Text;
using App.Content;
using App.Messaging;
using ClientRegistry;
using Diagnostics;
using Hosting;
using Messaging;
using ResultCodes;
using SocketTransport;
using Syretec.ServerRouter;

namespace DeviceProtocol
{
    /// <summary>
    /// The clients of the registered ports, the identification of the devices that connect, and
    /// the traffic reports.
    /// </summary>
    internal partial class DeviceInfoProbe : IClientRegistry
    {
        void IClientRegistry.UpdateClient(out ResultCode result, int externalPort, int localPort, string serialNumber, string @params)
        {
            lock (channel)
            {
                ClientChannel.MappingEntry mapping = channel.Mappings.Find(entry => entry.Port == externalPort);
                ClientHost host = sessions.Find(session => session.GetPort() == externalPort);
                if (mapping == null || host == null)
                {
                    result = ResultCode.ExternalPortNotFound;
                    return;
                }
                // A client already served on this local port is replaced.
                RemoveNodes(node => node.GetPort() == localPort && !(node is EventHub));
                ProcessRequest(new ClientChannel.ChannelRequest { Port = localPort, Identifier = serialNumber, Password = @params }, mapping.ClientType, host, serialNumber);
                result = ResultCode.Ok;
            }
        }

        /// <summary>
        /// Takes the client of the external port served on the local port off the router.
        /// </summary>
        void IClientRegistry.MoveClient(out ResultCode result, int externalPort, int localPort)
        {
            lock (channel)
            {
                result = RemoveNodes(node => node.GetHostPort() == externalPort && node.GetPort() == localPort) > 0 ? ResultCode.Ok : ResultCode.InternalPortNotFound;
            }
        }

        void IClientRegistry.Clear()
        {
            lock (channel)
            {
                RemoveNodes(node => true);
                foreach (ClientHost host in sessions)
                {
                    host.Stop();
                    host.Dispose();
                }
                sessions.Clear();
                channel.Mappings.Clear();
            }
        }

        private int RemoveNodes(Predicate<ContentNode> match)
        {
            foreach (ContentNode node in channels.FindAll(match))
                node.Refresh();
            return channels.RemoveAll(match);
        }

        /// <summary>
        /// A device is accepted when a client of its port, whose local port is open, has its
        /// identifier (on a DIRECT port, any device is); otherwise it is reported as unknown and declined.
        /// </summary>
        private void OnClientConnected(ClientHost host, string clientId, string rssi, SocketConnection connection, out bool accept)
        {
            ClientChannel.MappingEntry mapping;
            lock (channel)
            {
                accept = channels.Exists(node => node.GetHostPort() == host.GetPort() && node.IsReady() && (host.IsRunning() || node.GetLabel() == clientId));
                mapping = channel.Mappings.Find(entry => entry.Port == host.GetPort());
            }
            if (Logger2.Enabled)
                Logger2.Log("Device {0} on port {1}: {2}", clientId, host.GetPort(), accept ? "accepted" : "unknown");
            if (!accept && mapping != null && sink != null)
                sink.ReportClientType(mapping.ClientType, host.GetPort(), clientId, rssi, (connection.GetSocket().RemoteEndPoint as IPEndPoint)?.Address.ToString());
        }

        private void OnTrafficReceived(int port, int count)
        {
            SendCommand(port, ClientEventArgs.SalaveDevice, count);
        }

        private void OnTrafficSent(int port, int count)
        {
            SendCommand(port, ClientEventArgs.Router, count);
        }

        /// <summary>
        /// Mercury, Taipit, PGC, НЗИФ C102 and Teleofis modems open the link with a line holding
        /// their serial number and, after a comma, the signal level.
        /// </summary>
        private static void AuthenticateMercury(ClientHost host, SocketConnection connection, out string clientId, out string rssi)
        {
            ReadIdentification(connection, out clientId, out rssi);
        }

        private static void AuthenticateTaipit(ClientHost host, SocketConnection connection, out string clientId, out string rssi)
        {
            ReadIdentification(connection, out clientId, out rssi);
        }

        private static void AuthenticatePgc02(ClientHost host, SocketConnection connection, out string clientId, out string rssi)
        {
            ReadIdentification(connection, out clientId, out rssi);
        }

        private static void AuthenticateNzifC102(ClientHost host, SocketConnection connection, out string clientId, out string rssi)
        {
            ReadIdentification(connection, out clientId, out rssi);
        }

        private static void AuthenticateTeleofis(ClientHost host, SocketConnection connection, out string clientId, out string rssi)
        {
            ReadIdentification(connection, out clientId, out rssi);
        }

        /// <summary>
        /// A CENC device answers with its address, as HostEndpoint.TryParse reads it.
        /// </summary>
        private static void ReadResponse(ClientHost host, SocketConnection connection, out string clientId, out string rssi)
        {
            rssi = null;
            clientId = ClientHost.ReadLine(connection);
            if (!HostEndpoint.TryParse(clientId, out _, out _))
                clientId = null;
        }

        /// <summary>
        /// A SprutNet device announces itself with the 41-character line that R2ProtocolSprutNet
        /// later strips: it starts with '#' and holds six '#'-separated fields, the third being
        /// the device's identifier.
        /// </summary>
        private static void ParseCommandLine(ClientHost host, SocketConnection connection, out string clientId, out string rssi)
        {
            clientId = null;
            rssi = null;
            var text = new StringBuilder();
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < 20000)
            {
                byte[] data = connection.Receive(500, false);
                if (data != null)
                    text.Append(Encoding.ASCII.GetString(data));
                int start = text.ToString().IndexOf('#');
                if (start < 0 || text.Length < start + 41)
                    continue;
                string[] fields = text.ToString(start, 41).Split('#');
                if (fields.Length == 6 && !string.IsNullOrWhiteSpace(fields[2]))
                    clientId = fields[2];
                return;
            }
        }

        private static void ReadIdentification(SocketConnection connection, out string clientId, out string rssi)
        {
            rssi = null;
            clientId = null;
            string line = ClientHost.ReadLine(connection);
            if (line == null)
                return;
            string[] parts = line.Split(',');
            clientId = parts[0].Trim();
            if (parts.Length > 1)
                rssi = parts[1].Trim();
        }

        /// <summary>
        /// The state callbacks of the types whose protocol handler runs the link itself: the
        /// identified device is traced.
        /// </summary>
        private void OnNbIotStateChanged(ClientHost host, AuthState state, string clientId, string address, string rssi, SocketConnection connection) => TraceState(host, state, clientId, address, rssi);

        private void OnCd100StateChanged(ClientHost host, AuthState state, string clientId, string address, string rssi, SocketConnection connection) => TraceState(host, state, clientId, address, rssi);

        private void OnTaipitStateChanged(ClientHost host, AuthState state, string clientId, string address, string rssi, SocketConnection connection) => TraceState(host, state, clientId, address, rssi);

        private void OnWrxStateChanged(ClientHost host, AuthState state, string clientId, string address, string rssi, SocketConnection connection) => TraceState(host, state, clientId, address, rssi);

        private void OnSprutNetStateChanged(ClientHost host, AuthState state, string clientId, string address, string rssi, SocketConnection connection) => TraceState(host, state, clientId, address, rssi);

        private void OnAncomStateChanged(ClientHost host, AuthState state, string clientId, string address, string rssi, SocketConnection connection) => TraceState(host, state, clientId, address, rssi);

        private static void TraceState(ClientHost host, AuthState state, string clientId, string address, string rssi)
        {
            if (Logger2.Enabled)
                Logger2.Log("Port {0}: device {1} ({2}, rssi {3}) {4}", host.GetPort(), clientId, address, rssi, state);
        }
    }
}
