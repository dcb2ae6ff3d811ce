using System.Collections.Generic;

namespace Syretec.LpWan.Configurator.Services.DFU
{
    /// <summary>The size of a firmware page, in bytes.</summary>
    public enum PageSize
    {
        Size128 = 128,
        Size256 = 256,
        Size512 = 512,
        Size1024 = 1024,
        Size4096 = 4096,
        Size8192 = 8192
    }

    /// <summary>A firmware file cut into the pages that are uploaded one by one.</summary>
    public class DFUFile
    {
        public DFUFile(uint fileSize, uint crc, List<byte[]> pages)
        {
            FileSize = fileSize;
            Crc = crc;
            Pages = pages;
        }

        /// <summary>The size of the file the pages make up.</summary>
        public uint FileSize { get; }
        /// <summary>The CRC-32 of that file.</summary>
        public uint Crc { get; }
        public List<byte[]> Pages { get; }
    }

    public interface IDFUFileBuilder
    {
        DFUFile Build(PageSize pageSize, byte[] firmware);
    }

    /// <summary>CRC-32 (IEEE 802.3, reflected, as zip uses it): the project's Utils.Crc32 with the final inversion.</summary>
    public static class DFUCrc32
    {
        public static uint Compute(byte[] data) => Syretec.Types.Utils.Crc32(data, 0, data.Length) ^ 0xFFFFFFFF;
    }
}
