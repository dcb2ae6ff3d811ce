/*
 * Manages per-port client listeners: registering a port starts a ClientHost listener, records a
 * mapping entry and attaches device-type-specific authentication and status handlers, and
 * unregistering tears all of that down again. Both operations run under a lock on the shared
 * channel object and add or remove the channel.Mappings entry and the sessions host together.
 * Unregistering also refreshes and drops every entry in channels whose host port matches. Outcomes
 * are reported through an out ResultCode instead of exceptions.
 */
using System;
using System.Collections.Generic;
using App.Content;
using ClientRegistry;
using ClientRssiCallbacks;
using ClientStateCallbacks;
using Diagnostics;
using Hosting;
using Syretec.ServerRouter.Description;
using ListenerAcceptCallbacks;
using Resources;
using ResultCodes;
using SocketTransport;

namespace DeviceProtocol
{
    internal partial class DeviceInfoProbe : IClientRegistry
    {
        /// <summary>
        /// Status-changed handler for НЗИФУСД203 clients. It logs the device id and sends one
        /// SetMode frame on the connection with the value 100 and the one-byte payload 2. The host,
        /// state, deviceInfo and details arguments are not read.
        /// </summary>
        private void SendUpnpRequest(ClientHost host, AuthState state, string deviceId, string deviceInfo, string details, SocketConnection connection)
        {
            if (Logger2.Enabled)
                Logger2.Log(ResourceDecoder.ReadStringAt(2154), new object[] { deviceId });

            FrameBuilder frame = new FrameBuilder("");
            frame.Send(connection, FrameBuilder.FrameCommand.SetMode, 100u, new byte[] { 2 }, 1);
        }

        void IClientRegistry.RegisterClient(out ResultCode result, int port, R2ClientType clientType)
        {
            if (Logger2.Enabled)
                Logger2.Log(ResourceDecoder.ReadStringAt(2234), new object[] { port, clientType });

            // Result starts as Ok and changes only on the two early-return failure paths below.
            result = ResultCode.Ok;

            // Holding the lock across the duplicate check, Start and both list adds stops two
            // concurrent calls for the same port from both passing the check.
            lock (channel)
            {
                foreach (ClientChannel.MappingEntry entry in channel.Mappings)
                {
                    // Duplicates are detected by port alone. For example, registering port 5000 as
                    // ANCOM after it was registered as DIRECT fails with ExternalPortEAlreadyxist.
                    if (entry.Port == port)
                    {
                        if (Logger2.Enabled)
                            Logger2.Log(ResourceDecoder.ReadStringAt(2342), new object[] { port });

                        result = ResultCode.ExternalPortEAlreadyxist;
                        return;
                    }
                }

                if (Logger2.Enabled)
                    Logger2.Log(ResourceDecoder.ReadStringAt(2450), new object[] { port });

                ClientHost host = new ClientHost(port);
                // Every host gets the connected handler, whatever its client type.
                host.AddClientConnectedHandler(new ListenerAcceptCallback(OnClientConnected));
                try
                {
                    host.Start();
                }
                catch (Exception ex_)
                {
                    if (Logger2.Enabled)
                        Logger2.Log(ResourceDecoder.ReadStringAt(2566), new object[] { port, ex_.Message });

                    // A host that fails to start is never added to sessions or mappings, so the
                    // port stays free for a later attempt.
                    result = ResultCode.OpenTcpPortFail;
                    return;
                }

                // Both lists are updated only after Start succeeds, so they hold only started
                // hosts.
                sessions.Add(host);
                channel.Mappings.Add(new ClientChannel.MappingEntry { Port = port, ClientType = clientType });

                // DIRECT, R2, МЕРКУРИЙGPRS and any unlisted type get no extra handlers.
                // MercuryNBIOT, MercuryGPRS2SIM and МЕРКУРИЙ228 share AuthenticateMercury, and
                // only the first two also get a status handler.
                switch (clientType)
                {
                    case R2ClientType.DIRECT:
                    case R2ClientType.R2:
                    case R2ClientType.МЕРКУРИЙGPRS:
                        break;

                    case R2ClientType.НЗИФУСД204:
                        host.AddAuthenticatingHandler(new ClientRssiHandler(ProbeDeviceInfo));
                        break;

                    case R2ClientType.ANCOM:
                        host.AddStatusChangedHandler(new ClientStateCallback(OnAncomStateChanged));
                        break;

                    case R2ClientType.PGC02:
                        host.AddAuthenticatingHandler(new ClientRssiHandler(AuthenticatePgc02));
                        break;

                    case R2ClientType.НЗИФУСД203:
                        host.AddAuthenticatingHandler(new ClientRssiHandler(ReceiveSizedPayload));
                        host.AddStatusChangedHandler(new ClientStateCallback(SendUpnpRequest));
                        break;

                    case R2ClientType.CENC:
                        host.AddAuthenticatingHandler(new ClientRssiHandler(ReadResponse));
                        break;

                    case R2ClientType.УСПДCD100:
                        host.AddStatusChangedHandler(new ClientStateCallback(OnCd100StateChanged));
                        break;

                    case R2ClientType.ТЕЛЕОФИСWRX:
                        host.AddStatusChangedHandler(new ClientStateCallback(OnWrxStateChanged));
                        host.AddAuthenticatingHandler(new ClientRssiHandler(AuthenticateTeleofis));
                        break;

                    case R2ClientType.MercuryNBIOT:
                    case R2ClientType.MercuryGPRS2SIM:
                        host.AddAuthenticatingHandler(new ClientRssiHandler(AuthenticateMercury));
                        host.AddStatusChangedHandler(new ClientStateCallback(OnNbIotStateChanged));
                        break;

                    case R2ClientType.НЗИФC102:
                        host.AddAuthenticatingHandler(new ClientRssiHandler(AuthenticateNzifC102));
                        break;

                    case R2ClientType.SprutNet:
                        host.AddAuthenticatingHandler(new ClientRssiHandler(ParseCommandLine));
                        host.AddStatusChangedHandler(new ClientStateCallback(OnSprutNetStateChanged));
                        break;

                    case R2ClientType.МЕРКУРИЙ228:
                        host.AddAuthenticatingHandler(new ClientRssiHandler(AuthenticateMercury));
                        break;

                    case R2ClientType.Taipit:
                        host.AddAuthenticatingHandler(new ClientRssiHandler(AuthenticateTaipit));
                        host.AddStatusChangedHandler(new ClientStateCallback(OnTaipitStateChanged));
                        break;

                    default:
                        break;
                }
            }

            // Reached only on success, because both failures return from inside the lock.
            if (Logger2.Enabled)
                Logger2.Log(ResourceDecoder.ReadStringAt(2712), Array.Empty<object>());
        }

        void IClientRegistry.UnregisterClient(out ResultCode result, int port)
        {
            if (Logger2.Enabled)
                Logger2.Log(ResourceDecoder.ReadStringAt(2782), new object[] { port });

            // Result stays ExternalPortNotFound unless the full teardown below completes.
            result = ResultCode.ExternalPortNotFound;

            lock (channel)
            {
                ClientChannel.MappingEntry mapping = null;
                foreach (ClientChannel.MappingEntry entry in channel.Mappings)
                {
                    if (entry.Port == port)
                    {
                        mapping = entry;
                        break;
                    }
                }

                // A port with no mapping returns here with ExternalPortNotFound, and nothing is
                // stopped or removed.
                if (mapping == null)
                {
                    if (Logger2.Enabled)
                        Logger2.Log(ResourceDecoder.ReadStringAt(2866), new object[] { port });
                    return;
                }

                ClientHost host = null;
                // The host is found in sessions by its port, matching the mapping found above.
                foreach (ClientHost session in sessions)
                {
                    if (session.GetPort() == port)
                    {
                        host = session;
                        break;
                    }
                }

                // Removes every channel bound to this port, not just the first. The i-- undoes the
                // shift caused by RemoveAt. For example, with matches at indexes 2 and 3, removing
                // 2 moves the second match into 2, and i-- followed by i++ checks index 2 again.
                for (int i = 0; i < channels.Count; i++)
                {
                    if (channels[i].GetHostPort() == port)
                    {
                        channels[i].Refresh();
                        channels.RemoveAt(i--);
                    }
                }

                // The listener is stopped and disposed before its mapping and session entries are
                // removed, all while the lock is still held.
                host.Stop();
                host.Dispose();
                channel.Mappings.Remove(mapping);
                sessions.Remove(host);

                result = ResultCode.Ok;
            }

            // Logged only when the port was found and fully unregistered.
            if (Logger2.Enabled)
                Logger2.Log(ResourceDecoder.ReadStringAt(3110), Array.Empty<object>());
        }
    }
}
