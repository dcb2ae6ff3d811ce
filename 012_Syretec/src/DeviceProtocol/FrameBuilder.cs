using System;
using System.Collections.Generic;
using ByteCountCallbacks;
using Delegates;
using R2Protocols;
using SocketTransport;

namespace DeviceProtocol
{
    /// <summary>
    /// Framed link of the НЗИФ УСД-203: 0x68, command, number (4 bytes, little-endian), data
    /// length (2 bytes, little-endian), data, the sum of the bytes from command to the end of
    /// the data, 0x16. Meter data travels in Data frames; the other commands set up the link.
    /// </summary>
    internal class FrameBuilder : IR2Protocol
    {
        public enum FrameCommand : byte
        {
            Data = 0,
            GetSerialRequest = 1,
            GetSerialResponse = 2,
            SetMode = 3
        }

        private const byte Start = 0x68;
        private const byte End = 0x16;
        /// <summary>
        /// Start, command, four number bytes, two length bytes, sum and end: 10 bytes around the
        /// data.
        /// </summary>
        private const int Overhead = 10;
        private readonly string name;
        private readonly List<byte> received = new List<byte>();
        private R2ProtocolHandler handler;
        private ByteCountCallback sentCallback;
        private ByteCountCallback receivedCallback;

        public FrameBuilder(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;

        public void Send(SocketConnection connection, FrameCommand command, uint number, byte[] data, int count)
        {
            // Example: count 3 gives a 13-byte frame with the data at 8 to 10, the sum at 11 and
            // 0x16 at 12. data must hold at least count bytes.
            var frame = new byte[Overhead + count];
            frame[0] = Start;
            frame[1] = (byte)command;
            BitConverter.GetBytes(number).CopyTo(frame, 2);
            // The length field has 16 bits, so count must not exceed 65535.
            frame[6] = (byte)count;
            frame[7] = (byte)(count >> 8);
            Buffer.BlockCopy(data, 0, frame, 8, count);
            // Covers the 7 + count bytes from index 1: command, number, length and data. The byte
            // cast keeps the sum modulo 256, so 0x90 + 0x90 gives 0x20.
            frame[8 + count] = Sum(frame, 1, 7 + count);
            frame[9 + count] = End;
            connection.Send(frame);
        }

        public void AppendReceived(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
                received.Add(data[i]);
        }

        /// <summary>
        /// Takes the first whole frame out of the received bytes; bytes before a start byte and
        /// frames with a wrong sum are dropped.
        /// </summary>
        public bool TryReadFrame(out FrameCommand command, out byte[] data)
        {
            command = FrameCommand.Data;
            data = null;
            while (received.Count > 0)
            {
                if (received[0] != Start)
                {
                    received.RemoveAt(0);
                    continue;
                }
                // An incomplete header or frame stays in the buffer until more bytes arrive.
                if (received.Count < Overhead)
                    return false;
                int count = received[6] | (received[7] << 8);
                if (received.Count < Overhead + count)
                    return false;
                byte[] frame = received.GetRange(0, Overhead + count).ToArray();
                if (frame[9 + count] != End || frame[8 + count] != Sum(frame, 1, 7 + count))
                {
                    // Only the start byte is dropped, not the whole frame. A 0x68 inside the data
                    // can be a false start, and the real frame may begin among the following
                    // bytes.
                    received.RemoveAt(0);
                    continue;
                }
                received.RemoveRange(0, frame.Length);
                // The command byte is not checked. Values above 3 become unnamed commands, which
                // ReadData skips like the link setup ones.
                command = (FrameCommand)frame[1];
                data = new byte[count];
                Buffer.BlockCopy(frame, 8, data, 0, count);
                return true;
            }
            return false;
        }

        private static byte Sum(byte[] frame, int offset, int count)
        {
            int sum = 0;
            for (int i = offset; i < offset + count; i++)
                sum += frame[i];
            return (byte)sum;
        }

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
        }

        public void SendData(ref SocketConnection clientSocket, byte[] buffer)
        {
            try
            {
                // Data frames are always sent with number 0.
                Send(clientSocket, FrameCommand.Data, 0, buffer, buffer.Length);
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
                    // Unlike TimedPayload, a chunk is parsed in the same call, so a complete frame
                    // is returned at once.
                    AppendReceived(data, data.Length);
                    receivedCallback?.Invoke(this, data.Length);
                }
            }
            catch (Exception)
            {
                Drop(ref clientSocket);
                return null;
            }
            // Frames other than data are consumed and discarded here. Only one data frame is
            // returned per call; any further whole frames stay buffered for the next call.
            while (TryReadFrame(out FrameCommand command, out byte[] payload))
            {
                if (command == FrameCommand.Data)
                    return payload;
            }
            return null;
        }

        public void Reset()
        {
            received.Clear();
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
                clientSocket = null;
            }
            catch
            {
            }
            handler?.Invoke(this);
        }
    }
}
