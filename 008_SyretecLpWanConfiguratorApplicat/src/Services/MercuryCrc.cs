/*
 * Appends, extracts and checks a two-byte CRC at the end of byte frames. The checksum comes from
 * Utils.Crc16 over the whole message and is stored low byte first. CheckCrc splits off the last
 * two bytes with ExtractCrc and compares them with a newly computed value.
 */
namespace Syretec.LpWan.Configurator.Application.Services
{
    using Syretec.LpWan.Configurator.Services;
    using Syretec.Types;
    using System;
    using System.Linq;

    public class MercuryCrc : IMercuryCrc
    {
        public byte[] CalculateCrc(byte[] message)
        {
            ushort crc = Utils.Crc16(message, message.Length);
            // Low byte first: a CRC of 0x1234 gives {0x34, 0x12}.
            return new byte[] {(byte)(crc % 256),(byte)(crc / 256)};
        }

        public byte[] AddCrc(byte[] message)
        {
            return message.Concat(CalculateCrc(message)).ToArray();
        }

        public bool CheckCrc(byte[] messageWithCrc)
        {
            // A frame shorter than two bytes cannot hold a CRC, so it throws instead of returning
            // false.
            if (messageWithCrc.Length < 2)
                throw new ArgumentOutOfRangeException(nameof(messageWithCrc));

            ExtractCrc(messageWithCrc, out var expected, out var message);

            var actual = CalculateCrc(message);

            bool ElementsEquals(byte[] ar1, byte[] ar2)
            {
                for (int i = 0; i < ar1.Length; i++)
                {
                    if (ar1[i] != ar2[i])
                        return false;
                }

                return true;
            }

            // The length test runs first, so ElementsEquals never indexes past the shorter array.
            return expected.Length == actual.Length && ElementsEquals(expected, actual);
        }

        public void ExtractCrc(byte[] messageWithCrc, out byte[] crc, out byte[] message)
        {
            if (messageWithCrc.Length < 2)
                throw new ArgumentOutOfRangeException(nameof(messageWithCrc));

            crc = new byte[]
            {
                messageWithCrc[messageWithCrc.Length - 2],
                messageWithCrc[messageWithCrc.Length - 1]
            };

            message = messageWithCrc.Take(messageWithCrc.Length - 2).ToArray();
        }
    }
}
