/*
 * Contract that opens and closes a port together with a local port, closes all, sets mode, state
 * and policy per port, and sends bytes.
 */
using System;

namespace PortControl
{
    internal interface IPortController
    {
        void OpenPort(int port, int localPort);
        void ClosePort(int port, int localPort);
        void CloseAll();
        void SetPortMode(int port, ChangeKind kind);
        void SetPortState(int port, ChangeKind kind);
        void SetPortPolicy(int port, ChangeKind kind);
        void SendData(int port, Byte[] buffer);
    }
}
