using System;
using System.Collections.Generic;

namespace Syretec.LpWan.Configurator.Services.DFU.BC66
{
    /// <summary>
    /// BC66 modules take the firmware image as it is: whole pages of the chosen size, the last page
    /// as long as what remains; size and CRC are those of the image.
    /// </summary>
    public class DFUFileBuilder : IDFUFileBuilder
    {
        public DFUFile Build(PageSize pageSize, byte[] firmware)
        {
            int size = (int)pageSize;
            var pages = new List<byte[]>();
            for (int offset = 0; offset < firmware.Length; offset += size)
            {
                var page = new byte[Math.Min(size, firmware.Length - offset)];
                Buffer.BlockCopy(firmware, offset, page, 0, page.Length);
                pages.Add(page);
            }
            return new DFUFile((uint)firmware.Length, DFUCrc32.Compute(firmware), pages);
        }
    }
}
