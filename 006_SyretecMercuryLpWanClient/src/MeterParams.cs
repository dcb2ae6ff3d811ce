/*
 * Identifies a meter by its type and serial number; IDatabase keys every lookup on it.
 */
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.Mercury.LpWan.Client
{
    public struct MeterParams
    {
        public MeterType MeterType;
        public string SerialNumber;
    }
}
