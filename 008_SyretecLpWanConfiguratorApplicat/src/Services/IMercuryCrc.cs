namespace Syretec.LpWan.Configurator.Application.Services
{
    /// <summary>The CRC of Mercury meter messages.</summary>
    public interface IMercuryCrc
    {
        /// <summary>
        /// ExtractCrc splits a message carrying its CRC into the CRC and the bare message.
        /// </summary>
        byte[] CalculateCrc(byte[] message);
        byte[] AddCrc(byte[] message);
        bool CheckCrc(byte[] messageWithCrc);
        void ExtractCrc(byte[] messageWithCrc, out byte[] crc, out byte[] message);
    }
}
