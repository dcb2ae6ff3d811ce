/*
 * Runs one end of a framed link over a socket connection, with a raw byte mode used while the
 * stopped flag is set. Received bytes go from ReadData into the ByteBuffer. ProcessFrame takes
 * frames out of it, queues confirmations, settles confirmed or refused packets and returns only
 * Answer payloads. Outgoing commands and answers are queued in the same buffer and written by
 * SendPending. Each time Check runs, it can queue an Enquiry, drop a silent connection and flush
 * pending bytes. Every failure path closes the connection, sets the caller's reference to null and
 * calls the frame handler.
 */
using System;
using System.Diagnostics;
using ByteCountCallbacks;
using Delegates;
using Diagnostics;
using R2Protocols;
using Resources;
using SocketTransport;

namespace Messaging
{
    /// <summary>
    /// Implements a communication channel using the protocol interface.
    /// </summary>
    internal class HostEndpoint : IR2Protocol, IDisposable
    {
        /// <summary>
        /// Single handler, replaced on each AddFrameHandler call; called with this endpoint after
        /// the connection is dropped in Check, ReadData, SendPending or SendRaw.
        /// </summary>
        private R2ProtocolHandler frameHandler;
        /// <summary>
        /// Called with the byte count after each successful write, by both SendPending and SendRaw.
        /// </summary>
        private ByteCountCallback bytesSentCallback;
        private ByteCountCallback bytesReceivedCallback;

        /// <summary>
        /// Timeout for the alive state.
        /// </summary>
        private readonly Stopwatch heartbeatTimer;

        /// <summary>
        /// Timeout for the last valid data update.
        /// </summary>
        private readonly Stopwatch dataTimer;

        /// <summary>
        /// Timeout for the send delay.
        /// </summary>
        private readonly Stopwatch sendDelayTimer;

        /// <summary>
        /// Packet management class.
        /// </summary>
        private readonly ByteBuffer buffer;
        /// <summary>
        /// Packed address: the first dotted part is in the highest byte, as built by TryParse and
        /// unpacked by FormatAddress.
        /// </summary>
        private readonly uint address;
        private readonly string name;
        /// <summary>
        /// When set, the framed protocol is off: no heartbeat, no queued commands, SendData writes
        /// raw parity bytes, ProcessFrame returns raw received bytes, and the data timeout in Check
        /// grows from 180000 to 720000 ms.
        /// </summary>
        private bool stopped;


        public bool IsStopped()
        {
            return stopped;
        }

        public void SetStopped(bool value)
        {
            stopped = value;
        }

        /// <summary>
        /// Constructs the communication channel.
        /// </summary>
        /// <param name="address">Id of the channel.</param>
        /// <param name="name">Literal description name of the channel.</param>
        public HostEndpoint(uint address, string name)
        {
            heartbeatTimer = new Stopwatch();
            dataTimer = new Stopwatch();
            sendDelayTimer = new Stopwatch();
            // The buffer gets the same address as the endpoint.
            buffer = new ByteBuffer(address);
            this.address = address;
            this.name = name;
            SetStopped(false);
        }

        public override string ToString()
        {
            return string.Format(ResourceDecoder.ReadStringAt(10322), FormatAddress(address, name));
        }

        /// <summary>
        /// Attempts to convert the given string to an IPv4 address and a literal name.
        /// </summary>
        /// <param name="text">Input string.</param>
        /// <param name="address">IPv4 address.</param>
        /// <param name="name">Literal name.</param>
        /// <returns>True, if the string is a valid IPv4 address, otherwise false.</returns>
        public static bool TryParse(string text, out uint address, out string name)
        {
            address = 0;
            name = null;

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // Every occurrence of a resource string is removed before the text is parsed.
            text = text.Replace(ResourceDecoder.ReadStringAt(7732), "");

            int open = text.IndexOf('(');
            int close = text.IndexOf(')');

            if (open >= 0)
            {
                // Rejects a missing ')', a ')' placed before '(' and an empty "()".
                if (close < 0 || close <= open + 1)
                {
                    return false;
                }

                // A name is taken only when '(' follows some text; everything from '(' on,
                // including any text after ')', is cut off before the address is parsed.
                if (open > 0)
                {
                    name = text.Substring(open + 1, close - open - 1);
                    text = text.Substring(0, open);
                }
            }
            else if (close >= 0)
            {
                return false;
            }

            string[] parts = text.Split('.');

            // Exactly four dot-separated parts are required; "1.2.3" gives three and fails.
            if (parts.Length != 4)
            {
                return false;
            }

            for (int i = 0; i < parts.Length; i++)
            {
                // Each part must parse as a byte, so any part above 255, any empty part or any
                // non-digit part fails the whole parse. The address may be partly filled when
                // false is returned.
                if (!byte.TryParse(parts[i], out byte part))
                {
                    return false;
                }
                // The first part goes into the highest byte: for parts 1, 2, 3 and 4 the shifts
                // are 24, 16, 8 and 0, which gives 0x01020304.
                address |= (uint)part << 8 * (parts.Length - i - 1);
            }

            return true;
        }

        /// <summary>
        /// Releases the handlers of the channel.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Only drops the references so no callbacks fire afterwards; the buffer and timers are
            // left as they are.
            frameHandler = null;
            bytesSentCallback = null;
            bytesReceivedCallback = null;
        }

        /// <summary>
        /// Maintains communication.
        /// </summary>
        void IR2Protocol.Check(ref SocketConnection c)
        {
            if (c == null)
            {
                return;
            }

            // The heartbeat timer is restarted by every successful send, so an Enquiry is queued
            // only after 60000 ms without any write.
            if (!IsStopped() && heartbeatTimer.ElapsedMilliseconds >= 60000)
            {
                // send heartbeat
                if (buffer.GetPendingCount() <= 0)
                {
                    sendDelayTimer.Restart();
                }

                buffer.QueueCommand(CommandCode.Enquiry);

                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(10344), new object[] { this, buffer.GetNumber() });
                }

                heartbeatTimer.Restart();
            }

            // The data timer is restarted only when ProcessFrame gets a frame or raw bytes.
            // Without one for 180000 ms (720000 ms when stopped), the connection is dropped.
            if (dataTimer.ElapsedMilliseconds >= (IsStopped() ? 720000 : 180000))
            {
                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(10396), new object[] { this });
                }

                c.CloseConnection(true);
                c.Dispose();
                // Clearing the ref parameter also clears the caller's variable, so the caller sees
                // that the connection is gone.
                c = null;

                frameHandler?.Invoke(this);
                // Returning here skips the pending flush, because there is no connection left to
                // write to.
                return;
            }

            // Flushes any queued Enquiry, confirmation or refused resend. This includes
            // confirmations that ProcessFrame only queued.
            if (buffer.GetPendingCount() > 0 && (!sendDelayTimer.IsRunning || sendDelayTimer.ElapsedMilliseconds >= 0))
            {
                // data to resend
                SendPending(ref c);
            }
        }

        void IR2Protocol.ReceiveFrame(ref SocketConnection c)
        {
            // Any pending output is dropped and numbering restarts before the connection setup
            // commands are sent, even when stopped.
            buffer.ClearPending();
            buffer.ResetNumbering();

            if (IsStopped())
            {
                return;
            }

            buffer.QueueCommand(CommandCode.DeviceControl1);

            if (Logger2.Enabled)
            {
                Logger2.Log(ResourceDecoder.ReadStringAt(10522), new object[] { this, buffer.GetNumber() });
            }

            // Each command is written separately, because SendPending clears the queue after each
            // write.
            SendPending(ref c);

            buffer.QueueCommand(CommandCode.DeviceControl2);

            if (Logger2.Enabled)
            {
                Logger2.Log(ResourceDecoder.ReadStringAt(10632), new object[] { this, buffer.GetNumber() });
            }

            SendPending(ref c);
        }

        void IR2Protocol.ProcessClient(ref SocketConnection c)
        {
            if (IsStopped())
            {
                return;
            }

            // Sends DeviceControl1 first and only then clears pending output and resets numbering,
            // which is the reverse of the order in ReceiveFrame.
            buffer.QueueCommand(CommandCode.DeviceControl1);

            if (Logger2.Enabled)
            {
                Logger2.Log(ResourceDecoder.ReadStringAt(10716), new object[] { this, buffer.GetNumber() });
            }

            SendPending(ref c);

            buffer.ClearPending();
            buffer.ResetNumbering();
        }

        byte[] IR2Protocol.ReadData(ref SocketConnection c)
        {
            if (c == null)
            {
                return null;
            }

            try
            {
                // A null result still goes on to ProcessFrame, so a complete frame already in the
                // buffer is still handled.
                byte[] received = c.Receive(5, false);

                if (received != null)
                {
                    if (Logger2.Enabled)
                    {
                        Logger2.Log(ResourceDecoder.ReadStringAt(10804), new object[] { this, received.Length, BitConverter.ToString(received) });
                    }

                    // Received bytes are appended to the buffer first; frame boundaries are found
                    // later by TryTakeFrame.
                    buffer.AddReceived(received, 0, received.Length);

                    bytesReceivedCallback?.Invoke(this, received.Length);
                }

                return ProcessFrame();
            }
            catch (Exception exc)
            {
                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(10860), new object[] { this, exc });
                }

                try
                {
                    c.CloseConnection(true);
                    c.Dispose();
                    c = null;
                }
                catch
                {
                }

                // The partly received input is discarded so it is not mixed with data from a later
                // connection.
                buffer.Clear();

                frameHandler?.Invoke(this);

                return null;
            }
        }

        void IR2Protocol.Reset()
        {
            // Restarts both timeouts and empties the buffer, so Check does not time out a fresh
            // connection straight away.
            dataTimer.Restart();
            heartbeatTimer.Restart();
            buffer.Clear();
        }

        void IR2Protocol.SubscribeReceivedByteCount(ByteCountCallback callback)
        {
            bytesReceivedCallback = callback;
        }

        void IR2Protocol.SubscribeByteCount(ByteCountCallback callback)
        {
            bytesSentCallback = callback;
        }

        void IR2Protocol.AddFrameHandler(R2ProtocolHandler handler)
        {
            frameHandler = handler;
        }

        /// <summary>
        /// data must not be null, because its Length is read on both paths.
        /// </summary>
        void IR2Protocol.SendData(ref SocketConnection c, byte[] data)
        {
            if (!IsStopped())
            {
                // In framed mode, the payload is queued as an Answer and written at once along
                // with anything else already pending.
                buffer.QueueAnswer(data, 0, data.Length);

                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(10978), new object[] { this, data.Length, BitConverter.ToString(data), buffer.GetNumber() });
                }

                SendPending(ref c);

                return;
            }

            if (Logger2.Enabled)
            {
                Logger2.Log(ResourceDecoder.ReadStringAt(10918), new object[] { this, data.Length, BitConverter.ToString(data) });
            }

            // In stopped mode, the bytes are written straight to the socket after SetParityBits
            // has rewritten bit 7 of the caller's array in place.
            SendRaw(data, ref c);
        }

        private byte[] ProcessFrame()
        {
            // When no complete frame is available, a stopped endpoint returns whatever raw bytes
            // have arrived, while a running one returns null and waits for more.
            if (!buffer.TryTakeFrame(out CommandCode code, out uint number, out byte[] data))
            {
                if (!IsStopped())
                {
                    return null;
                }

                byte[] raw = buffer.TakeReceived();

                if (raw == null)
                {
                    return null;
                }

                dataTimer.Restart();

                // Bit 7 is cleared in place, so a received 0xC1 is returned as 0x41.
                ClearParityBits(raw, 0, raw.Length);

                return raw;
            }

            dataTimer.Restart();

            if (Logger2.Enabled)
            {
                string text = data == null ? ResourceDecoder.ReadStringAt(11172) : BitConverter.ToString(data);
                Logger2.Log(ResourceDecoder.ReadStringAt(11068), new object[] { this, code, data == null ? 0 : data.Length, text, buffer.GetNumber() });
            }

            // Enquiry, Answer and Idle frames are each answered with a confirmation. It is only
            // queued here and is written by the next SendPending, for example in Check.
            if (code == CommandCode.Enquiry || code == CommandCode.Answer ||
                code == CommandCode.Idle)
            {
                if (buffer.GetPendingCount() <= 0)
                {
                    sendDelayTimer.Restart();
                }

                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(11184), new object[] { this, buffer.GetNumber() });
                }

                buffer.QueueConfirm(buffer.GetNumber());
            }
            else if (code == CommandCode.Confirm)
            {
                if (buffer.GetPendingCount() <= 0)
                {
                    sendDelayTimer.Restart();
                }

                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(11246), new object[] { this, buffer.GetNumber() });
                }

                // Passes the current number together with the number received in the frame, so the
                // buffer can settle the acknowledged packet.
                buffer.Confirmed(buffer.GetNumber(), number);
            }
            else if (code == CommandCode.NegativeAcknowledge)
            {
                if (buffer.GetPendingCount() <= 0)
                {
                    sendDelayTimer.Restart();
                }

                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(11320), new object[] { this, buffer.GetNumber(), number });
                }

                // A refused packet is handed back to the buffer, which can leave bytes pending for
                // Check to send again.
                buffer.Refused(buffer.GetNumber(), number);
            }

            // Only Answer payloads go back to the caller; control frames yield null even after
            // they have been handled.
            return code == CommandCode.Answer ? data : null;
        }

        private void SendPending(ref SocketConnection c)
        {
            try
            {
                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(11410), new object[] { this, buffer.GetPendingCount(), BitConverter.ToString(buffer.GetPending(), 0, buffer.GetPendingCount()) });
                }

                // Writes all queued bytes in one segment. If c is null, the call throws and the
                // catch below handles it.
                c.SendSegment(buffer.GetPending(), 0, buffer.GetPendingCount());

                // The count is read before ClearPending, so the callback gets the number of bytes
                // actually written.
                bytesSentCallback?.Invoke(this, buffer.GetPendingCount());

                buffer.ClearPending();

                // Reset stops the timer, so Check sees it as not running until something is queued
                // into an empty buffer again.
                sendDelayTimer.Reset();

                // Any write counts as activity, which pushes the next heartbeat 60000 ms into the
                // future.
                heartbeatTimer.Restart();
            }
            catch (Exception exc)
            {
                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(11466) + exc, new object[] { this });
                }

                // Closing is wrapped so that a failing or null connection cannot stop the frame
                // handler from being called.
                try
                {
                    c.CloseConnection(true);
                    c.Dispose();
                    c = null;
                }
                catch
                {
                }

                frameHandler?.Invoke(this);
            }
        }

        private void SendRaw(byte[] data, ref SocketConnection c)
        {
            try
            {
                // Even parity: bit 7 is set when bits 0 to 6 hold an odd number of ones. 0x43 has
                // three such ones and becomes 0xC3, while 0x41 has two and stays 0x41.
                SetParityBits(data, 0, data.Length);

                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(11512), new object[] { this, data.Length, BitConverter.ToString(data) });
                }

                c.Send(data);

                bytesSentCallback?.Invoke(this, data.Length);

                heartbeatTimer.Restart();
            }
            catch (Exception exc)
            {
                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(11570) + exc, new object[] { this });
                }

                try
                {
                    c.CloseConnection(true);
                    c.Dispose();
                    c = null;
                }
                catch
                {
                }

                frameHandler?.Invoke(this);
            }
        }

        /// <summary>
        /// Changes the array in place and does nothing for null; offset plus count must stay within
        /// the array.
        /// </summary>
        private static void SetParityBits(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                return;
            }

            for (int i = offset; i < offset + count; i++)
            {
                int ones = 0;

                for (int bit = 0; bit < 7; bit++)
                {
                    if (IsBitSet(data[i], bit))
                    {
                        ones++;
                    }
                }

                // Bit 7 is cleared first so that an incoming value of that bit cannot affect the
                // result.
                data[i] = (byte)(data[i] & ~(1 << 7));

                if (ones % 2 == 1)
                {
                    data[i] = (byte)SetBit(data[i], 7);
                }
            }
        }

        /// <summary>
        /// Changes the array in place and does nothing for null, leaving bits 0 to 6 as they were.
        /// </summary>
        private static void ClearParityBits(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                return;
            }

            for (int i = offset; i < offset + count; i++)
            {
                data[i] = (byte)(data[i] & ~(1 << 7));
            }
        }

        /// <summary>
        /// Gets a string representative of the given IPv4 address and literal name.
        /// </summary>
        /// <param name="address">IPv4 address.</param>
        /// <param name="name">Literal name.</param>
        /// <returns>String representative of the given IPv4 address and literal name.</returns>
        private static string FormatAddress(uint address, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                // The bytes are taken highest first, which reverses the packing done in TryParse;
                // a name is added only when it is not null or empty.
                return string.Format(ResourceDecoder.ReadStringAt(11628), new object[] { (address >> 24) & 0xFF, (address >> 16) & 0xFF, (address >> 8) & 0xFF, address & 0xFF });
            }

            return string.Format(ResourceDecoder.ReadStringAt(11666), new object[] { (address >> 24) & 0xFF, (address >> 16) & 0xFF, (address >> 8) & 0xFF, address & 0xFF, name });
        }

        /// <summary>
        /// Sets a given bit of an unsigned 64-bit value.
        /// </summary>
        /// <param name="value">Value to set the bit of</param>
        /// <param name="bit">Bit index, from 0 to 63</param>
        /// <returns>Value with the bit set</returns>
        private static ulong SetBit(ulong value, int bit)
        {
            if (bit < 0 || bit >= 64)
            {
                return value;
            }

            // Callers pass a byte and cast the result back; bit 7 fits, so no data is lost.
            return value | (((ulong)1) << bit);
        }

        /// <summary>
        /// Returns a given bit value from an unsigned 64-bit value.
        /// </summary>
        /// <param name="value">Value to get the bit value of</param>
        /// <param name="bit">Bit index, from 0 to 63</param>
        /// <returns>True if the bit is set, otherwise false</returns>
        private static bool IsBitSet(ulong value, int bit)
        {
            if (bit < 0 || bit >= 64)
            {
                return false;
            }

            // The signed casts do not change the result, because the test is only whether the
            // masked value is nonzero.
            return (((long)(value)) & (((long)(1)) << (bit))) != 0;
        }
    }
}
