/*
 * Data channel protocol selector: None 0 is the default, and LpWan 1 is labelled LPWAN.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{

    /// <summary>
    /// Протокол
    /// </summary>
    public enum DataChannelProtocol
    {
        [Settings("None")]
        None = 0,


        [Settings("LPWAN")]
        LpWan = 1
    }
}
