// Part of the LPWAN module stand-in: a SPODES (DLMS/COSEM) meter on the optical port, answering
// HDLC frames (IEC 62056-46) as a meter does: SNRM and DISC with UA, the AARQ with an AARE, GET
// (the clock, and the load profile buffer in blocks) and ACTION. It is no emulation of a meter's
// firmware; the values come from the clock and a profile it keeps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LpWanDevice
{
    public sealed class DlmsMeterStandIn
    {
        private const int BlockSize = 48;
        private int _sendSequence;
        private byte[] _blockData;

        /// <summary>Method calls received: the bytes after ACTION's tag, choice and invoke-id.</summary>
        public List<byte[]> Actions { get; } = new List<byte[]>();
        /// <summary>The load profile: one (time, value) record per hour.</summary>
        public List<(DateTime Time, uint Value)> Profile { get; } = Enumerable.Range(0, 6)
            .Select(h => (DateTime.UtcNow.Date.AddHours(h), (uint)(1000 + h * 25))).ToList();

        /// <summary>
        /// A whole HDLC frame in the buffer is answered; true also while a frame is still arriving,
        /// so that nothing else takes its bytes.
        /// </summary>
        public bool TryAnswer(byte[] buffer, ref int length, Stream port)
        {
            if (length == 0 || buffer[0] != 0x7E || length > 1 && (buffer[1] & 0xF0) != 0xA0) return false;
            if (length < 3) return true;
            int size = (buffer[2] | (buffer[1] & 0x07) << 8) + 2;
            if (length < size) return true;
            var frame = buffer.Take(size).ToArray();
            length -= size;
            Buffer.BlockCopy(buffer, size, buffer, 0, length);
            // Destination (the meter's address, 1 to 4 bytes) ends at the byte with the low bit set; the source is the client's.
            int at = 3;
            while (at < frame.Length - 1 && (frame[at] & 1) == 0) at++;
            var server = frame.Skip(3).Take(at - 2).ToArray();
            // A frame that is not closed by the flag, fails its HCS or FCS, or is for another address gets no answer.
            // The HCS follows the header, the FCS all the rest; each is the checksum of the bytes from the format on.
            bool ChecksumFollows(int count) => Fcs(frame.Skip(1).Take(count)).SequenceEqual(frame.Skip(1 + count).Take(2));
            if (frame[size - 1] != 0x7E || at + 6 > size || !IsOwnAddress(server) || !ChecksumFollows(size - 4)
                || size > at + 6 && (size < at + 12 || !ChecksumFollows(at + 2)))
                return true;
            var client = frame[at + 1];
            var control = frame[at + 2];
            byte[] answer = null;
            if (control == 0x93 || control == 0x53)
                answer = Frame(client, server, 0x73, null);
            else if ((control & 1) == 0)
            {
                // After the HCS: the LLC header (3 bytes), then the APDU, then the FCS and the flag.
                var reply = Apdu(frame.Skip(at + 8).Take(frame.Length - at - 11).ToArray());
                if (reply != null)
                {
                    var nextReceive = ((control >> 1) + 1) & 7;
                    var answerControl = (byte)(nextReceive << 5 | 0x10 | (_sendSequence++ & 7) << 1);
                    answer = Frame(client, server, answerControl, new byte[] { 0xE6, 0xE7, 0x00 }.Concat(reply).ToArray());
                }
            }
            if (answer == null) return true;
            port.Write(answer, 0, answer.Length);
            port.Flush();
            return true;
        }

        /// <summary>The meter's physical (lower HDLC) address; its management logical device is the upper address 1.</summary>
        public int PhysicalAddress { get; set; } = 1;

        /// <summary>
        /// A server address of one byte is the upper (logical) address alone; of two or four bytes, the upper
        /// address, then the lower (physical) one, 7 bits a byte.
        /// </summary>
        private bool IsOwnAddress(byte[] server)
        {
            if (server.Length == 1) return server[0] >> 1 == 1;
            if (server.Length != 2 && server.Length != 4) return false;
            int half = server.Length / 2, upper = 0, lower = 0;
            for (int i = 0; i < half; i++)
            {
                upper = upper << 7 | server[i] >> 1;
                lower = lower << 7 | server[half + i] >> 1;
            }
            return upper == 1 && lower == PhysicalAddress;
        }

        private byte[] Apdu(byte[] apdu)
        {
            switch (apdu[0])
            {
                case 0x60: // AARQ: accepted, no diagnostic
                    return Hex("61 29 A1 09 06 07 60 85 74 05 08 01 01 A2 03 02 01 00 A3 05 A1 03 02 01 00 "
                        + "BE 10 04 0E 08 00 06 5F 1F 04 00 00 18 1D 00 80 00 07");
                case 0xC3: // ACTION-Request-Normal
                    Actions.Add(apdu.Skip(3).ToArray());
                    return new byte[] { 0xC7, 0x01, apdu[2], 0x00, 0x00 };
                case 0xC0 when apdu[1] == 0x01: // GET-Request-Normal: class, OBIS, attribute
                    var classId = apdu[3] << 8 | apdu[4];
                    var attribute = apdu[11];
                    if (classId == 8 && attribute == 2)
                        return new byte[] { 0xC4, 0x01, apdu[2], 0x00, 0x09, 0x0C }.Concat(DateTimeBytes(DateTime.UtcNow)).ToArray();
                    if (classId == 7 && attribute == 2)
                    {
                        _blockData = ProfileBuffer();
                        return Block(apdu[2], 1);
                    }
                    return new byte[] { 0xC4, 0x01, apdu[2], 0x01, 0x04 }; // object-undefined
                case 0xC0 when apdu[1] == 0x02 && _blockData != null: // GET-Request-Next: the block number received
                    var received = apdu[3] << 24 | apdu[4] << 16 | apdu[5] << 8 | apdu[6];
                    return Block(apdu[2], received + 1);
            }
            return null;
        }

        /// <summary>GET-Response-With-Datablock: last-block, block number, raw data as an octet string.</summary>
        private byte[] Block(byte invokeId, int number)
        {
            var part = _blockData.Skip((number - 1) * BlockSize).Take(BlockSize).ToArray();
            bool last = number * BlockSize >= _blockData.Length;
            return new byte[] { 0xC4, 0x02, invokeId, (byte)(last ? 1 : 0), (byte)(number >> 24), (byte)(number >> 16), (byte)(number >> 8), (byte)number, 0x00, (byte)part.Length }
                .Concat(part).ToArray();
        }

        /// <summary>array of structure { date-time, double-long-unsigned }.</summary>
        private byte[] ProfileBuffer()
        {
            var data = new List<byte> { 0x01, (byte)Profile.Count };
            foreach (var (time, value) in Profile)
            {
                data.AddRange(new byte[] { 0x02, 0x02, 0x09, 0x0C });
                data.AddRange(DateTimeBytes(time));
                data.AddRange(new byte[] { 0x06, (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
            }
            return data.ToArray();
        }

        private static byte[] DateTimeBytes(DateTime t) => new byte[]
        {
            (byte)(t.Year >> 8), (byte)t.Year, (byte)t.Month, (byte)t.Day, (byte)(((int)t.DayOfWeek + 6) % 7 + 1),
            (byte)t.Hour, (byte)t.Minute, (byte)t.Second, 0x00, 0x00, 0x00, 0x00
        };

        private static byte[] Hex(string hex) => hex.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();

        /// <summary>Frame format type 3: format and length, addresses, control, HCS and information when there is any, FCS.</summary>
        private static byte[] Frame(byte client, byte[] server, byte control, byte[] information)
        {
            var frame = new List<byte> { 0xA0, 0x00, client };
            frame.AddRange(server);
            frame.Add(control);
            if (information != null)
            {
                frame[1] = (byte)(frame.Count + 4 + information.Length);
                frame.AddRange(Fcs(frame));
                frame.AddRange(information);
            }
            else frame[1] = (byte)(frame.Count + 2);
            frame.AddRange(Fcs(frame));
            return new byte[] { 0x7E }.Concat(frame).Concat(new byte[] { 0x7E }).ToArray();
        }

        /// <summary>CRC-16/X.25, low byte first.</summary>
        private static byte[] Fcs(IEnumerable<byte> data)
        {
            ushort fcs = 0xFFFF;
            foreach (var b in data)
            {
                fcs ^= b;
                for (int i = 0; i < 8; i++) fcs = (ushort)((fcs & 1) != 0 ? (fcs >> 1) ^ 0x8408 : fcs >> 1);
            }
            fcs ^= 0xFFFF;
            return new[] { (byte)fcs, (byte)(fcs >> 8) };
        }
    }
}
