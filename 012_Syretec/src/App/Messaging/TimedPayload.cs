using System;
using System.Diagnostics;
using System.IO;
using ByteCountCallbacks;
using Delegates;
using R2Protocols;
using SocketTransport;

namespace App.Messaging
{
    /// <summary>
    /// Device side of a data concentrator that answers in bursts: bytes are gathered until the
    /// line has been quiet for a moment and then handed on as one payload. With the timeout
    /// flag set, three minutes without any byte close the link.
    /// </summary>
    internal class TimedPayload : IR2Protocol
    {
        /// <summary>
        /// A payload ends once this many milliseconds pass after the last chunk, so a burst with a
        /// longer gap inside it comes out as two payloads.
        /// </summary>
        private const int QuietMilliseconds = 50;
        private readonly string name;
        private readonly string identifier;
        private readonly bool useReceiveTimeout;
        private readonly MemoryStream gathered = new MemoryStream();
        private readonly Stopwatch quietTimer = new Stopwatch();
        private readonly Stopwatch receiveTimer = new Stopwatch();
        private R2ProtocolHandler handler;
        private ByteCountCallback sentCallback;
        private ByteCountCallback receivedCallback;

        public TimedPayload(string name, string identifier, bool useReceiveTimeout)
        {
            this.name = name;
            this.identifier = identifier;
            this.useReceiveTimeout = useReceiveTimeout;
        }

        public override string ToString() => name + " " + identifier;

        public void Dispose()
        {
            handler = null;
            sentCallback = null;
            receivedCallback = null;
        }

        public void ReceiveFrame(ref SocketConnection clientSocket)
        {
        }

        public void ProcessClient(ref SocketConnection clientSocket)
        {
        }

        public void Check(ref SocketConnection clientSocket)
        {
            // 180000 ms is the three minutes. receiveTimer first runs after a chunk or Reset, and
            // an unstarted Stopwatch reads 0, so before either of those no drop happens.
            if (clientSocket == null || !useReceiveTimeout || receiveTimer.ElapsedMilliseconds < 180000)
                return;
            Drop(ref clientSocket);
        }

        public void SendData(ref SocketConnection clientSocket, byte[] buffer)
        {
            try
            {
                clientSocket.Send(buffer);
                sentCallback?.Invoke(this, buffer.Length);
            }
            catch (Exception)
            {
                Drop(ref clientSocket);
            }
        }

        public byte[] ReadData(ref SocketConnection clientSocket)
        {
            try
            {
                byte[] data = clientSocket.Receive(5, false);
                if (data != null)
                {
                    gathered.Write(data, 0, data.Length);
                    quietTimer.Restart();
                    receiveTimer.Restart();
                    receivedCallback?.Invoke(this, data.Length);
                    // A call that received bytes never returns a payload, so the caller must keep
                    // polling. The payload comes out on a later call, 50 ms after the last chunk.
                    return null;
                }
            }
            catch (Exception)
            {
                Drop(ref clientSocket);
                return null;
            }
            if (gathered.Length == 0 || quietTimer.ElapsedMilliseconds < QuietMilliseconds)
                return null;
            // ToArray copies, so clearing the stream leaves the payload intact. SetLength(0) also
            // moves Position back to 0, so the next burst is written from the start.
            byte[] payload = gathered.ToArray();
            gathered.SetLength(0);
            return payload;
        }

        public void Reset()
        {
            gathered.SetLength(0);
            // Discards a partial burst and restarts the three-minute count.
            receiveTimer.Restart();
        }

        public void AddFrameHandler(R2ProtocolHandler aClientConnected)
        {
            handler = aClientConnected;
        }

        public void SubscribeByteCount(ByteCountCallback aBytesReadFromClient)
        {
            sentCallback = aBytesReadFromClient;
        }

        public void SubscribeReceivedByteCount(ByteCountCallback aBytesReadFromClient)
        {
            receivedCallback = aBytesReadFromClient;
        }

        private void Drop(ref SocketConnection clientSocket)
        {
            try
            {
                clientSocket.CloseConnection(true);
                clientSocket.Dispose();
                // The caller's reference becomes null, so Check returns early for it afterwards.
                // The handler is called even when closing threw.
                clientSocket = null;
            }
            catch
            {
            }
            handler?.Invoke(this);
        }
    }
}
