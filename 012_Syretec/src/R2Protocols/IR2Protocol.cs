/*
 * Contract for a disposable protocol object working on a SocketConnection: receiving frames,
 * processing, checking, sending and reading bytes, plus registering frame handlers and sent and
 * received byte count callbacks. The socket is passed by ref, so an implementation may replace the
 * caller's variable.
 */
using System;
using Delegates;
using ByteCountCallbacks;
using SocketTransport;

namespace R2Protocols
{
    internal interface IR2Protocol : IDisposable
    {
        void ReceiveFrame(ref SocketConnection clientSocket);
        void ProcessClient(ref SocketConnection clientSocket);
        void Check(ref SocketConnection clientSocket);
        void SendData(ref SocketConnection clientSocket, Byte[] buffer);
        Byte[] ReadData(ref SocketConnection clientSocket);
        void Reset();
        void AddFrameHandler(R2ProtocolHandler aClientConnected);
        void SubscribeByteCount(ByteCountCallback aBytesReadFromClient);
        void SubscribeReceivedByteCount(ByteCountCallback aBytesReadFromClient);
    }
}
