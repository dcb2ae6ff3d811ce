using System;
using System.Collections.Generic;

namespace Messaging
{
    /// <summary>
    /// Frame codes of the CENC link, after the ASCII control characters they are named for.
    /// </summary>
    internal enum CommandCode : byte
    {
        Answer = 0x02,
        Enquiry = 0x05,
        Confirm = 0x06,
        DeviceControl1 = 0x11,
        DeviceControl2 = 0x12,
        NegativeAcknowledge = 0x15,
        Idle = 0x16
    }

    /// <summary>
    /// Packet management of the CENC link (HostEndpoint). A frame is 0x01, code, the
    /// endpoint's address (4 bytes, big-endian), number, data length (2 bytes, big-endian), data
    /// and the XOR of every byte before it. Outgoing frames wait in the send buffer until
    /// HostEndpoint sends them; an answer frame stays until its number is confirmed, and is sent
    /// again on a negative acknowledge.
    /// </summary>
    internal class ByteBuffer
    {
        private const byte Start = 0x01;
        private const int Overhead = 10;
        private readonly uint address;
        private readonly List<byte> incoming = new List<byte>();
        private readonly List<byte> outgoing = new List<byte>();
        private byte[] unconfirmed;
        private uint number;

        public ByteBuffer(uint address)
        {
            this.address = address;
        }

        /// <summary>Bytes waiting to be sent.</summary>
        public int GetPendingCount() => outgoing.Count;

        /// <summary>The send buffer.</summary>
        public byte[] GetPending() => outgoing.ToArray();

        /// <summary>Empties the send buffer.</summary>
        public void ClearPending() => outgoing.Clear();

        /// <summary>Starts numbering again and forgets the unconfirmed answer.</summary>
        public void ResetNumbering()
        {
            number = 0;
            unconfirmed = null;
        }

        /// <summary>Empties both buffers and starts numbering again.</summary>
        public void Clear()
        {
            incoming.Clear();
            ClearPending();
            ResetNumbering();
        }

        /// <summary>The number of the next answer frame.</summary>
        public uint GetNumber() => number;

        /// <summary>Queues a frame without data.</summary>
        public void QueueCommand(CommandCode code) => outgoing.AddRange(Frame(code, number, Array.Empty<byte>(), 0, 0));

        /// <summary>Queues data as an answer frame, kept until it is confirmed.</summary>
        public void QueueAnswer(byte[] data, int offset, int count)
        {
            unconfirmed = Frame(CommandCode.Answer, number, data, offset, count);
            outgoing.AddRange(unconfirmed);
            number = (number + 1) & 0xFF;
        }

        /// <summary>Adds received bytes.</summary>
        public void AddReceived(byte[] data, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
                incoming.Add(data[i]);
        }

        /// <summary>Takes every received byte as it is; null when there is none.</summary>
        public byte[] TakeReceived()
        {
            if (incoming.Count == 0)
                return null;
            byte[] raw = incoming.ToArray();
            incoming.Clear();
            return raw;
        }

        /// <summary>
        /// Takes the first whole frame for this address out of the received bytes; other bytes
        /// before it are dropped.
        /// </summary>
        public bool TryTakeFrame(out CommandCode code, out uint frameNumber, out byte[] data)
        {
            code = CommandCode.Idle;
            frameNumber = 0;
            data = null;
            while (incoming.Count > 0)
            {
                if (incoming[0] != Start)
                {
                    incoming.RemoveAt(0);
                    continue;
                }
                if (incoming.Count < Overhead)
                    return false;
                int count = (incoming[7] << 8) | incoming[8];
                if (incoming.Count < Overhead + count)
                    return false;
                byte[] frame = incoming.GetRange(0, Overhead + count).ToArray();
                uint frameAddress = (uint)(frame[2] << 24 | frame[3] << 16 | frame[4] << 8 | frame[5]);
                if (Check(frame, Overhead + count - 1) != frame[Overhead + count - 1] || frameAddress != address)
                {
                    incoming.RemoveAt(0);
                    continue;
                }
                incoming.RemoveRange(0, frame.Length);
                code = (CommandCode)frame[1];
                frameNumber = frame[6];
                data = count == 0 ? null : new byte[count];
                if (data != null)
                    Buffer.BlockCopy(frame, 9, data, 0, count);
                return true;
            }
            return false;
        }

        /// <summary>Confirms a received frame.</summary>
        public void QueueConfirm(uint current) => outgoing.AddRange(Frame(CommandCode.Confirm, current, Array.Empty<byte>(), 0, 0));

        /// <summary>The peer confirmed a frame: the answer with that number is done.</summary>
        public void Confirmed(uint current, uint confirmed)
        {
            if (unconfirmed != null && unconfirmed[6] == (byte)confirmed)
                unconfirmed = null;
        }

        /// <summary>The peer refused a frame: the answer with that number is sent again.</summary>
        public void Refused(uint current, uint refused)
        {
            if (unconfirmed != null && unconfirmed[6] == (byte)refused)
                outgoing.AddRange(unconfirmed);
        }

        private byte[] Frame(CommandCode code, uint frameNumber, byte[] data, int offset, int count)
        {
            var frame = new byte[Overhead + count];
            frame[0] = Start;
            frame[1] = (byte)code;
            frame[2] = (byte)(address >> 24);
            frame[3] = (byte)(address >> 16);
            frame[4] = (byte)(address >> 8);
            frame[5] = (byte)address;
            frame[6] = (byte)frameNumber;
            frame[7] = (byte)(count >> 8);
            frame[8] = (byte)count;
            Buffer.BlockCopy(data, offset, frame, 9, count);
            frame[Overhead + count - 1] = Check(frame, Overhead + count - 1);
            return frame;
        }

        private static byte Check(byte[] frame, int count)
        {
            byte check = 0;
            for (int i = 0; i < count; i++)
                check ^= frame[i];
            return check;
        }
    }
}
