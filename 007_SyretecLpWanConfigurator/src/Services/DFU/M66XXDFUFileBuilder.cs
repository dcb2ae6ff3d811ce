using System;
using System.Collections.Generic;

namespace Syretec.LpWan.Configurator.Services.DFU.M66XX
{
    /// <summary>
    /// M66 modules write whole flash pages: the image is padded with 0xFF to a whole number of
    /// pages, and size and CRC are those of the padded file.
    /// </summary>
    public class DFUFileBuilder : IDFUFileBuilder
    {
        public DFUFile Build(PageSize pageSize, byte[] firmware)
        {
            int size = (int)pageSize;
            int count = (firmware.Length + size - 1) / size;
            var file = new byte[count * size];
            for (int i = firmware.Length; i < file.Length; i++) file[i] = 0xFF;
            Buffer.BlockCopy(firmware, 0, file, 0, firmware.Length);
            var pages = new List<byte[]>();
            for (int i = 0; i < count; i++)
            {
                var page = new byte[size];
                Buffer.BlockCopy(file, i * size, page, 0, size);
                pages.Add(page);
            }
            return new DFUFile((uint)file.Length, DFUCrc32.Compute(file), pages);
        }
    }
}
