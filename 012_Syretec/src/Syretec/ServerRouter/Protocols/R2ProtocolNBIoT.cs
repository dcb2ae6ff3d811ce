/*
 * Adapts a socket connection to the IR2Protocol interface: it sends and receives raw byte arrays,
 * reports byte counts to callbacks and signals when the connection is dropped. Each of ReadData,
 * SendData and Check closes and disposes the socket on failure or timeout, clears the caller's
 * reference through the ref parameter and then raises the connection-closed handler. When the
 * receive timeout is enabled, a stopwatch shared by ReadData, Reset and Check tracks idle time.
 * Check can only expire once Reset or a successful ReadData has started that stopwatch.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using ByteCountCallbacks;
using Delegates;
using Diagnostics;
using R2Protocols;
using SocketTransport;

namespace Syretec.ServerRouter.Protocols
{
    public class R2ProtocolNBIoT : IR2Protocol, IDisposable
    {
        private event R2ProtocolHandler onConnectionClosed = null;
        private event ByteCountCallback onDataReceived = null;
        private event ByteCountCallback onDataSended = null;
        private string toStringInfo;
        private readonly bool useReceiveDataTimeOut;
        private readonly string serverId = null;
        private readonly string clientId = null;
        /// <summary>
        /// Created stopped, so its elapsed time stays zero and Check cannot time out until Restart
        /// runs in Reset or ReadData.
        /// </summary>
        private readonly Stopwatch receiveTimeOutStopWatch;

        #region region constructors

        /// <summary>
        /// When useReceiveDataTimeOut is false, Check, ReadData and Reset never touch the
        /// stopwatch.
        /// </summary>
        public R2ProtocolNBIoT(string toStringInfo, bool useReceiveDataTimeOut, string serverId, string clientId)
        {
            this.receiveTimeOutStopWatch = new Stopwatch();
            this.toStringInfo = toStringInfo;
            this.serverId = serverId;
            this.clientId = clientId;
            this.useReceiveDataTimeOut = useReceiveDataTimeOut;
        }

        #endregion region constructors

        public override string ToString()
        {
            // Caches an empty string when no info was given, so later calls skip the null check.
            return this.toStringInfo ?? (this.toStringInfo = "");
        }

        #region region IDisposable

        /// <summary>
        /// Only drops the subscribed handlers; the socket belongs to the caller and is not closed
        /// here.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.onConnectionClosed = null;
            this.onDataReceived = null;
            this.onDataSended = null;
        }
        #endregion region IDisposable

        #region region IR2Protocol

        void IR2Protocol.ReceiveFrame(ref SocketConnection socket)
        {
        }

        void IR2Protocol.ProcessClient(ref SocketConnection socket)
        {
        }

        void IR2Protocol.Check(ref SocketConnection socket)
        {
            if (socket == null)
                return;
            if (this.useReceiveDataTimeOut)
            {
                // 180000 ms is three minutes without any received data since the last Restart.
                if (this.receiveTimeOutStopWatch.ElapsedMilliseconds >= 180000)
                {
                    //odpojuj se nema data
                    if (Logger2.Enabled)
                        Logger2.Log("timeout "+180000.ToString() + " mS. Lost connection!", new object[] { this });
                    // Errors while closing are swallowed so the closed handler below is still
                    // raised.
                    try
                    {
                        socket.CloseConnection(true);
                        socket.Dispose();
                        // Clearing the caller's variable through ref makes the null guard above
                        // return early on any later call.
                        socket = null;
                    }catch { }
                    this.onConnectionClosed?.Invoke(this);
                    return;
                }
            }
        }

        void IR2Protocol.SendData(ref SocketConnection socket, byte[] data)
        {
            try
            {
                if (Logger2.Enabled)
                    Logger2.Log("Send({1} bytes): {2}", new object[] { this, data.Length, BitConverter.ToString(data) });

                socket.Send(data);
                // Sent byte count is reported only after Send returns without throwing.
                this.onDataSended?.Invoke(this, data.Length);
            }
            catch (Exception ex)
            {
                if (Logger2.Enabled)
                    Logger2.Log("Failed sending data to device: " + ex, new object[] { this });
                try
                {
                    socket.CloseConnection(true);
                    socket.Dispose();
                    socket = null;
                }
                catch { }
                this.onConnectionClosed?.Invoke(this);
            }
        }

        byte[] IR2Protocol.ReadData(ref SocketConnection socket)
        {
            byte[] buffer = null;
            try
            {
                // A null result means nothing arrived, so the timer is not restarted and no count
                // is reported.
                buffer = socket.Receive(5, false);

                if (buffer != null)
                {
                    // receive data now
                    if (Logger2.Enabled)
                        Logger2.Log("Receive({1} bytes): {2}", new object[] { this, buffer.Length, BitConverter.ToString(buffer) });
                    if (this.useReceiveDataTimeOut)
                        this.receiveTimeOutStopWatch.Restart();
                    // with received bytes info
                    this.onDataReceived?.Invoke(this, buffer.Length);
                }
            }
            catch (Exception ex)
            {
                if (Logger2.Enabled)
                    Logger2.Log("Failed when receiving data: " + ex, new object[] { this });
                try
                {
                    socket.CloseConnection(true);
                    socket.Dispose();
                    socket = null;
                }
                catch { }
                this.onConnectionClosed?.Invoke(this);
            }
            // Null is returned both when nothing arrived and after a failure; after a failure the
            // caller's socket variable is also null.
            return buffer;
        }


        void IR2Protocol.Reset()
        {
            if (this.useReceiveDataTimeOut)
            {
                this.receiveTimeOutStopWatch.Restart();
            }
        }

        void IR2Protocol.AddFrameHandler(R2ProtocolHandler target)
        {
            // Assignment replaces any earlier subscriber rather than adding one; the two methods
            // below behave the same way.
            this.onConnectionClosed = target;
        }

        void IR2Protocol.SubscribeReceivedByteCount(ByteCountCallback target)
        {
            this.onDataReceived = target;
        }

        void IR2Protocol.SubscribeByteCount(ByteCountCallback target)
        {
            this.onDataSended = target;
        }

        #endregion region IR2Protocol
    }
}
