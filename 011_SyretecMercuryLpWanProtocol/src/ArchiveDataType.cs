/*
 * Archive data kinds numbered by declaration order: None 0, Fixed 1, Current 2.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    public enum ArchiveDataType
    {
        [Settings("None")]
        None,


        [Settings("Fixed")]
        Fixed,


        [Settings("Current")]
        Current
    }
}
