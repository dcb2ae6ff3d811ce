/*
 * Pairs the sending meter with its command header, without CommandCompleteParams' id or state.
 */
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.Mercury.LpWan.Client
{
    public struct ReceiveCommandParams
    {
        public MeterParams MeterParams;
        public CommandHeaderFromMeter CommandHeader;
    }
}
