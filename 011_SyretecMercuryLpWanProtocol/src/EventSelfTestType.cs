/*
 * Self-test event codes 0 to 12: 1 is meter initialization, and the rest report a unit either in
 * error or back to norm. Parity does not tell error from norm, because computing-unit error 4 has
 * no norm code, which shifts the later pairs.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// События самотестирования
    /// </summary>
    public enum EventSelfTestType
    {
        [Settings("None")]

        None = 0,

        [Settings("Meter initialization")]
        MeterInit = 1,


        [Settings("Measuring unit - error")]
        MeasureUnitError = 2,


        [Settings("Measuring unit - norm")]
        MeasureUnitNorm = 3,


        [Settings("Computing unit - error")]
        ComputeUnitError = 4,


        /// <summary>
        /// From 5 on, each error code is odd and its norm code follows at the next even value.
        /// </summary>
        [Settings("Real time clock - error")]
        RealTimeClockError = 5,


        [Settings("Real time clock - norm")]
        RealTimeClockNorm = 6,


        [Settings("Power supply - error")]
        PowerSupplyError = 7,


        [Settings("Power supply - norm")]
        PowerSupplyNorm = 8,


        [Settings("Display - error")]
        DisplayError = 9,


        [Settings("Display - norm")]
        DisplayNorm = 10,


        [Settings("Memory - error")]
        MemoryError = 11,


        [Settings("Memory - norm")]
        MemoryNorm = 12
    }
}
