using System;
using System.Diagnostics;
using System.Text;
using ByteCountCallbacks;
using Delegates;
using Diagnostics;
using R2Protocols;
using Resources;
using SocketTransport;

namespace Transport.Relay
{
    /// <summary>
    /// Relay link to one peer: answers the peer's identification frame with its own, strips that
    /// frame from incoming data and, on the server side only, closes the link after 180000 ms
    /// (three minutes) without received data.
    /// </summary>
    internal class RelayConnection : IR2Protocol, IDisposable
    {
        private R2ProtocolHandler disconnected;
        private ByteCountCallback writeData;
        private ByteCountCallback dataChanged;
        private string ip;
        private readonly bool isServer;
        private readonly string pattern;
        private readonly string description;
        private readonly Stopwatch stopwatch = new Stopwatch();

        public RelayConnection(string ip, bool isServer, string pattern, string description)
        {
            this.ip = ip;
            this.isServer = isServer;
            this.pattern = pattern;
            this.description = description;
        }
        
        public override string ToString()
        {
            return this.ip ?? (this.ip = "");
        }

        #region IDisposable Support
        void IDisposable.Dispose()
        {
            this.disconnected = null;
            this.writeData = null;
            this.dataChanged = null;
        }
        #endregion IDisposable Support
        void IR2Protocol.ReceiveFrame(ref SocketConnection connection)
        {
        }
        void IR2Protocol.ProcessClient(ref SocketConnection connection)
        {
        }
        void IR2Protocol.Check(ref SocketConnection connection)
        {
            if (connection == null)
            {
                return;
            }

            if (!this.isServer)
            {
                return;
            }

            if (this.stopwatch.ElapsedMilliseconds < 180000L)
            {
                return;
            }

            if (Logger2.Enabled)
            {
                // The decoded strings wrap the timeout value; the timeout itself is the 180000 ms
                // literal above.
                Logger2.Log(ResourceDecoder.ReadStringAt(9724) + 180000 + ResourceDecoder.ReadStringAt(9820), new object[] { this });
            }

            try
            {
                // Closing is best effort: any exception is swallowed so the disconnect callback
                // below still runs.
                connection.CloseConnection(true);
                connection.Dispose();
                // Clearing the ref parameter tells the caller the connection is gone.
                connection = null;
            }
            catch
            {
            }

            this.disconnected?.Invoke(this);
        }
        void IR2Protocol.SendData(ref SocketConnection connection, byte[] s)
        {
            try
            {
                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(9834), new object[] { this, s.Length, BitConverter.ToString(s) });
                }

                connection.Send(s);
                this.writeData?.Invoke(this, s.Length);
            }
            catch (Exception ex)
            {
                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(9880) + ex, new object[] { this });
                }

                try
                {
                    connection.CloseConnection(true);
                    connection.Dispose();
                    connection = null;
                }
                catch
                {
                }

                this.disconnected?.Invoke(this);
            }
        }
        byte[] IR2Protocol.ReadData(ref SocketConnection connection)
        {
            byte[] data = null;
            try
            {
                // A null result means nothing was read; it is returned unchanged and does not
                // restart the idle timer.
                data = connection.Receive(5, false);
                if (data != null)
                {
                    if (Logger2.Enabled)
                    {
                        Logger2.Log(ResourceDecoder.ReadStringAt(9936), new object[] { this, data.Length, BitConverter.ToString(data) });
                    }

                    if (this.isServer)
                    {
                        // Only received data restarts the idle timer; sending does not keep a
                        // server link alive.
                        this.stopwatch.Restart();
                    }

                    // Reports the raw length, including any identification frame stripped below.
                    this.dataChanged?.Invoke(this, data.Length);
                    
                    int k;
                    ushort w;
                    string a;
                    // The loop stops 5 bytes before the end, so k + 4 is always in range. A frame
                    // that starts in the last 5 bytes is never found.
                    for (k = 0; data != null && k < data.Length - 5; k++)
                    {
                        // Frame layout: C0 C6, a 2-byte big-endian total length, 00, ASCII text,
                        // 0A, C1. With a 4-byte text the total length is 11.
                        if (data[k] == 0xc0)
                        {
                            if (data[k + 1] == 0xc6)
                            {
                                if (data[k + 4] == 0x00)
                                {
                                    if (data.Length > (k + 3))
                                    {
                                        w = (ushort) ((data[k + 2] << 8) | data[k + 3]);
                                        // A total length of 7 is the framing alone, with no text;
                                        // anything at or below 7 is ignored.
                                        if (w > 7)
                                        {
                                            // Ensures the whole frame fits in the buffer before
                                            // its trailer is read.
                                            if (data.Length >= (k + w))
                                            {
                                                if (data[k + w - 2] == 0x0a)
                                                {
                                                    if (data[k + w - 1] == 0xc1)
                                                    {
                                                        // The text sits after the 5 header bytes and before
                                                        // the 2 trailer bytes, hence w - 7 bytes.
                                                        a = Encoding.ASCII.GetString(data, k + 5, w - 7);
                                                        if ((k == 0) && (data.Length == w))
                                                        {
                                                            // A buffer holding only the frame yields null, so
                                                            // the caller sees no payload.
                                                            data = null;
                                                        }
                                                        else
                                                        {
                                                            byte[] s = new byte[data.Length - w];
                                                            for (int i = 0; i < s.Length; i++)
                                                                s[i] = data[i + (i < k ? 0 : w)];
                                                            data = s;
                                                            // After stripping, the scan goes on over the
                                                            // shortened buffer; since k++ runs next, it resumes
                                                            // at index 1, not 0.
                                                            k = 0;
                                                        }

                                                        // Only a frame whose text equals description is
                                                        // answered; any other frame is still stripped.
                                                        if (a == this.description)
                                                        {
                                                            // The reply carries pattern in place of the text,
                                                            // with type byte 01 where the request had 00.
                                                            // Characters are cut to their low byte, so pattern
                                                            // is expected to be ASCII.
                                                            byte[] au = new byte[7 + this.pattern.Length];
                                                            int r = 0;
                                                            au[r++] = 0xc0;
                                                            au[r++] = 0xc6;
                                                            // The length covers the whole frame: for a
                                                            // 4-character pattern it is 11, written as 00 0B.
                                                            au[r++] = (byte) (au.Length >> 8);
                                                            au[r++] = (byte) (au.Length & 0xFF);
                                                            au[r++] = 0x01;
                                                            for (int i = 0; i < this.pattern.Length; i++)
                                                            {
                                                                au[r++] = (byte) this.pattern[i];
                                                            }

                                                            au[r++] = 0x0a;
                                                            au[r] = 0xc1;

                                                            // An exception here falls to the catch below and
                                                            // drops the link, returning whatever data was
                                                            // stripped up to then.
                                                            connection.Send(au);
                                                            this.writeData?.Invoke(this, au.Length);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) //lost connection
            {
                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(9982) + ex, new object[] { this });
                }

                try
                {
                    connection.CloseConnection(true);
                    connection.Dispose();
                    connection = null;
                }
                catch
                {
                }

                this.disconnected?.Invoke(this);
            }

            return data;
        }
        void IR2Protocol.Reset()
        {
            if (!this.isServer)
            {
                return;
            }
            
            this.stopwatch.Restart();
        }
        /// <summary>
        /// Each subscribe method replaces any earlier callback; only one handler is kept at a time.
        /// </summary>
        void IR2Protocol.AddFrameHandler(R2ProtocolHandler handler)
        {
            this.disconnected = handler;
        }
        void IR2Protocol.SubscribeByteCount(ByteCountCallback callback)
        {
            this.writeData = callback;
        }
        void IR2Protocol.SubscribeReceivedByteCount(ByteCountCallback callback)
        {
            this.dataChanged = callback;
        }
    }
}
