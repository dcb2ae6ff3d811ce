/*
 * Names a target meter and whether its command is compressed and encrypted.
 */
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.Mercury.LpWan.Client
{
    public struct CmndParams
    {
        public MeterParams MeterParams;
        public bool Compress;
        public bool Encrypt;
    }
}
