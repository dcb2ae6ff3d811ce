/*
 * Archive storage choices with implicit values 0 to 3, so reordering members renumbers them.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    public enum ArchiveDataStore
    {
        [Settings("None")]
        None,


        [Settings("Permanent")]
        Permanent,


        [Settings("Temporary")]
        Temporary,


        [Settings("NotStore")]
        NotStore
    }
}
