/*
 * External-influence event codes: 1 and 2 start and end a magnetic-field event, while 3 and 4 are
 * single cover-opening events with no end code.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Внешние воздействия
    /// </summary>
    public enum EventExternalType
    {
        [Settings("None")]

        None = 0,

        [Settings("Magnetic field - start")]
        MagneticFieldStart = 1,


        [Settings("Magnetic field - end")]
        MagneticFieldEnd = 2,


        [Settings("Meter terminal cover open")]
        TerminalCoverOpen = 3,


        [Settings("Meter cover open")]
        CoverOpen = 4
    }
}
