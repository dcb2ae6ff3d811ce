/*
 * Contract for commands addressed by port number: sending bytes, changing client state or mode,
 * releasing a port or client with or without a local port, sending an SMS text and switching an
 * alarm.
 */
using System;

namespace PortCommands
{
    internal interface IPortCommandSink
    {
        void SendPayload(int port, Byte[] buffer);
        void SetClientState(int port, ChangeKind kind);
        void SetClientMode(int port, ChangeKind kind);
        void ReleasePort(int port, int localPort);
        void ReleaseClient(int port, int localPort);
        void ReleasePort(int port);
        void ReleaseClient(int port);
        void SendSmsCommand(string msisdn, string text);
        void SetAlarm(bool enabled);
    }
}
