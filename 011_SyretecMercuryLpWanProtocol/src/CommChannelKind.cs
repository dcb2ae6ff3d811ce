/*
 * Communication channel kinds IPv4 1, IPv6 2 and NIDD 3; None, labelled Uncertain, is 0, the
 * default value.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Вид канала связи
    /// </summary>
    public enum CommChannelKind
    {
        [Settings("Uncertain")]
        None = 0,

        [Settings("IPv4")]
        Ipv4 = 1,

        [Settings("IPv6")]
        Ipv6 = 2,

        [Settings("NIDD")]
        NIDD = 3
    }
}
