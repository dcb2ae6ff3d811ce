/*
 * Turns each incoming client request into a connection handler chosen by client type, and passes
 * that handler's events to a router event sink as client status reports. The constructor loads a
 * ClientChannel from the configuration text; its configuration is later handed to some protocol
 * objects. ProcessRequest registers type-specific callbacks on the host and builds the handler. It
 * then reports Ready or Stopped, wires the handler's events to the On* methods, resets it, records
 * it in channels and removes the client from the host. R2 requests reuse a recorded EventHub that
 * matches host port and identifier instead of creating a new one.
 */
namespace DeviceProtocol
{
    using Hosting;
    using ClientRegistry;
    using System.Runtime.CompilerServices;
    using App.Content;
    using App.Messaging;
    using ClientRssiCallbacks;
    using ClientStateCallbacks;
    using Syretec.ServerRouter.Description;
    using Syretec.ServerRouter.Protocols;
    using PipeProtocol;
    using Serial.Client2;
    using Heartbeat;
    using Network.Watchdog;
    using Syretec.ServerRouter;
    using System.Collections.Generic;
    using System;
    using PortRssiCallbacks;
    using PortTrafficCallbacks;
    using ServerHandlers;
    using Transport.Relay;
    using Messaging;
    using RouterEvents;
    using ListenerApp.Sockets;
    using Resources;

    internal partial class DeviceInfoProbe : IClientRegistry
    {
        /// <summary>
        /// Loaded in the constructor; ProcessRequest passes its configuration to the NBIoT,
        /// SprutNet and ANCOM protocol objects.
        /// </summary>
        private readonly ClientChannel channel;
        /// <summary>
        /// Set once from the constructor argument, which may be null.
        /// </summary>
        private readonly IRouterEventSink sink = null;
        private readonly List<ClientHost> sessions = null;
        /// <summary>
        /// Every handler ProcessRequest has wired, in creation order. The R2 case searches it for
        /// an existing EventHub, and a Contains check on it decides whether wiring is skipped.
        /// </summary>
        private readonly List<ContentNode> channels = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeviceInfoProbe(string configuration, IRouterEventSink eventSink)
        {
            sink = eventSink;
            sessions = new List<ClientHost>();
            channels = new List<ContentNode>();

            // The channel is built and loaded in a local, so the readonly field is assigned only
            // after Load returns.
            ClientChannel newChannel = new ClientChannel();
            newChannel.Load(configuration);
            channel = newChannel;
        }

        /// <summary>
        /// Status reports in this class go through here; with a null sink the report is dropped
        /// without error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NotifyStatus(Syretec.ServerRouter.EClientStatus status, string address, string message, int port)
        {
            if (sink != null)
            {
                sink.ReportStatus(status, address, message, port);
            }
        }

        /// <summary>
        /// Forwards port, event arguments and code to the sink as given; nothing happens when there
        /// is no sink.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendCommand(int port, ClientEventArgs args, int code)
        {
            if (sink == null)
            {
                return;
            }
            sink.ReportClientEvent(port, args, code);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessRequest(ClientChannel.ChannelRequest request, R2ClientType clientType, ClientHost host, string clientId)
        {
            ContentNode handler = null;
            // Only DIRECT clients start marked as running; every other type is marked not running
            // before its handler is built.
            host.SetIsRunning(clientType == R2ClientType.DIRECT);
            switch (clientType)
            {
                default:
                    // The default shape, also used by PGC02, ТЕЛЕОФИСWRX and DIRECT. The first
                    // transport is an unflagged ConnectionWatchdog named by formatting resource
                    // string 176 with the host port, then the request port. The second is a
                    // flagged watchdog named by resource string 154 plus the request port; for
                    // request port 10 that is the resource text followed by "10".
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new ConnectionWatchdog(string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port), false), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                case R2ClientType.R2:
                    // The first EventHub whose host port and label equal this host's port and the
                    // request identifier wins. The break below leaves only the foreach, not the
                    // switch.
                    foreach (ContentNode node in channels)
                    {
                        if (!(node is EventHub))
                        {
                            continue;
                        }
                        if (node.GetHostPort() != host.GetPort())
                        {
                            continue;
                        }
                        if (node.GetLabel() != request.Identifier)
                        {
                            continue;
                        }
                        handler = node;
                        break;
                    }
                    // If no hub matched, a fresh one is made. Either way the request's port and
                    // password are then subscribed to it, so requests with the same identifier on
                    // one host share one hub.
                    if (handler == null)
                    {
                        handler = new EventHub(request.Identifier, host);
                    }
                    ((EventHub) handler).Subscribe(request.Port, request.Password);
                    break;
                case R2ClientType.НЗИФУСД204:
                    // The callback is added to the host before the handler is created, and a
                    // HeartbeatClient takes the place of the first watchdog.
                    host.AddAuthenticatingHandler(new ClientRssiHandler(ProbeDeviceInfo));
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new HeartbeatClient(string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port)), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                case R2ClientType.PGC02:
                    host.AddAuthenticatingHandler(new ClientRssiHandler(AuthenticatePgc02));
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new ConnectionWatchdog(string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port), false), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                // Both types share one state callback and an R2ProtocolNBIoT built from the
                // formatted name, the channel configuration and the request identifier.
                case R2ClientType.MercuryNBIOT:
                case R2ClientType.MercuryGPRS2SIM:
                    host.AddStatusChangedHandler(new ClientStateCallback(OnNbIotStateChanged));
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new R2ProtocolNBIoT(string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port), false, channel.GetConfiguration(), request.Identifier), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                case R2ClientType.УСПДCD100:
                    host.AddStatusChangedHandler(new ClientStateCallback(OnCd100StateChanged));
                    // TimedPayload takes the formatted name, then the request identifier, then
                    // false.
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new TimedPayload(string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port), request.Identifier, false), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                case R2ClientType.Taipit:
                    host.AddAuthenticatingHandler(new ClientRssiHandler(AuthenticateTaipit));
                    host.AddStatusChangedHandler(new ClientStateCallback(OnTaipitStateChanged));
                    // Taipit and НЗИФC102 pass true to the first watchdog, where the default shape
                    // passes false.
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new ConnectionWatchdog(string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port), true), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                case R2ClientType.НЗИФC102:
                    host.AddAuthenticatingHandler(new ClientRssiHandler(AuthenticateNzifC102));
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new ConnectionWatchdog(string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port), true), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                case R2ClientType.CENC:
                    {
                        uint endpointAddress;
                        string endpointHost;
                        // The TryParse result is not checked. Whatever address and host it yields
                        // build the HostEndpoint in the first transport slot, which has no
                        // formatted name.
                        HostEndpoint.TryParse(request.Identifier, out endpointAddress, out endpointHost);
                        host.AddAuthenticatingHandler(new ClientRssiHandler(ReadResponse));
                        handler = new ConnectionHandler(request.Port, request.Identifier, host, new HostEndpoint(endpointAddress, endpointHost), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    }
                    break;
                case R2ClientType.НЗИФУСД203:
                    host.AddAuthenticatingHandler(new ClientRssiHandler(ReceiveSizedPayload));
                    host.AddStatusChangedHandler(new ClientStateCallback(SendUpnpRequest));
                    // Registers both an authenticating and a state callback, and uses a
                    // FrameBuilder named by the same host-port and request-port format.
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new FrameBuilder(string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port)), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                case R2ClientType.МЕРКУРИЙ228:
                case R2ClientType.МЕРКУРИЙGPRS:
                    host.AddAuthenticatingHandler(new ClientRssiHandler(AuthenticateMercury));
                    // The request password goes in first. Only МЕРКУРИЙ228 passes true as the last
                    // AuthPayload argument, and МЕРКУРИЙGPRS passes false.
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new AuthPayload(request.Password, string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port), false, clientType == R2ClientType.МЕРКУРИЙ228), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                case R2ClientType.ТЕЛЕОФИСWRX:
                    host.AddStatusChangedHandler(new ClientStateCallback(OnWrxStateChanged));
                    host.AddAuthenticatingHandler(new ClientRssiHandler(AuthenticateTeleofis));
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new ConnectionWatchdog(string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port), false), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                case R2ClientType.DIRECT:
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new ConnectionWatchdog(string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port), false), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                case R2ClientType.M250Old:
                    // The pipe session is named from a resource prefix plus the host port, not the
                    // request port. All M250Old requests on one host therefore share a pipe name.
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new PipeSession(ResourceDecoder.ReadStringAt(132) + host.GetPort().ToString()), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                case R2ClientType.SprutNet:
                    host.AddStatusChangedHandler(new ClientStateCallback(OnSprutNetStateChanged));
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new R2ProtocolSprutNet(string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port), false, channel.GetConfiguration(), request.Identifier), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
                // Same shape as SprutNet, but a RelayConnection fills the first transport slot.
                case R2ClientType.ANCOM:
                    host.AddStatusChangedHandler(new ClientStateCallback(OnAncomStateChanged));
                    handler = new ConnectionHandler(request.Port, request.Identifier, host, new RelayConnection(string.Format(ResourceDecoder.ReadStringAt(176), host.GetPort(), request.Port), false, channel.GetConfiguration(), request.Identifier), new ConnectionWatchdog(ResourceDecoder.ReadStringAt(154) + request.Port.ToString(), true));
                    break;
            }
            // Runs before the reuse check, so a reused EventHub also gets a Ready or Stopped
            // report for the new request port, with no address or message.
            NotifyStatus(handler.IsReady() ? EClientStatus.Ready : EClientStatus.Stopped, null, null, request.Port);
            // A reused EventHub is already in the list with its events wired. Returning here keeps
            // sink callbacks from being attached twice, which would report each event twice. The
            // client is still removed from the host before returning.
            if (channels.Contains(handler))
            {
                host.RemoveClient(clientId);
                return;
            }
            // Author reports WaitConnection, Summary reports Connected and Caption reports
            // Transmitting. Title goes to the empty OnProgress and Orientation reports Error.
            // Margin and Padding go to the traffic callbacks.
            handler.Author += new PortRssiCallback(OnWaitConnection);
            handler.Summary += new PortRssiCallback(OnConnected);
            handler.Caption += new PortRssiCallback(OnTransmitting);
            handler.Margin += new PortTrafficCallback(OnTrafficReceived);
            handler.Padding += new PortTrafficCallback(OnTrafficSent);
            handler.Title += new PortRssiCallback(OnProgress);
            handler.Orientation += new ServerHandler(OnError);
            // Reset runs after every event is attached, so any event raised during Reset already
            // reaches the sink. It also runs before the handler is recorded in channels.
            handler.Reset();
            channels.Add(handler);
            // The client leaves the host only after its handler is recorded; both exit paths of
            // this method remove it.
            host.RemoveClient(clientId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnError(TcpServer server)
        {
            // The port comes from the failing server, not from a request.
            NotifyStatus(EClientStatus.Error, null, null, server.GetPort());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWaitConnection(int port, string address, string message)
        {
            // Address and message from the handler pass through unchanged.
            NotifyStatus(EClientStatus.WaitConnection, address, message, port);
        }

        /// <summary>
        /// Progress events are accepted and discarded; nothing reaches the sink.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProgress(int port, string address, string message)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTransmitting(int port, string address, string message)
        {
            // Reports Transmitting with the handler's own address and message.
            NotifyStatus(EClientStatus.Transmitting, address, message, port);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnConnected(int port, string address, string message)
        {
            // Reports Connected for the port the handler raised.
            NotifyStatus(EClientStatus.Connected, address, message, port);
        }
    }
}
