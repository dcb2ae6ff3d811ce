/*
 * Codes for current-related meter events, with explicit values 0 to 31 and no gaps. Most codes
 * form start/end pairs: the odd value starts a condition and the next even value ends it; for
 * example, 5 starts and 6 ends export on phase C. The member suffixes L1, L2 and L3 match phases
 * A, B and C in the labels. Apart from None, only 31 has no partner code.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// События по току
    /// </summary>
    public enum EventCurrentType
    {
        [Settings("None")]

        None = 0,

        /// <summary>
        /// 1–6 mark the start and end of export on phases A, B and C in turn.
        /// </summary>
        [Settings("Export, phase A - start")]
        CurrentExportStartL1 = 1,


        [Settings("Export, phase A - end")]
        CurrentExportEndL1 = 2,


        [Settings("Export, phase B - start")]
        CurrentExportStartL2 = 3,


        [Settings("Export, phase B - end")]
        CurrentExportEndL2 = 4,


        [Settings("Export, phase C - start")]
        CurrentExportStartL3 = 5,


        [Settings("Export, phase C - end")]
        CurrentExportEndL3 = 6,


        /// <summary>
        /// 7–12 mark a current-transformer break on each phase, in the same A, B, C order.
        /// </summary>
        [Settings("Transformer break, phase a - start")]
        CurrentTransformerBreakStartL1 = 7,


        [Settings("Transformer break, phase A - end")]
        CurrentTransformerBreakEndL1 = 8,


        [Settings("Transformer break, phase B - start")]
        CurrentTransformerBreakStartL2 = 9,


        [Settings("Transformer break, phase B - end")]
        CurrentTransformerBreakEndL2 = 10,


        [Settings("Transformer break, phase C - start")]
        CurrentTransformerBreakStartL3 = 11,


        [Settings("Transformer break, phase C - end")]
        CurrentTransformerBreakEndL3 = 12,


        /// <summary>
        /// 13–16 are phase-independent: a current imbalance pair, then a current-transformer
        /// short-circuit pair.
        /// </summary>
        [Settings("Current imbalance - start")]
        ImbalanceStart = 13,


        [Settings("Current imbalance - end")]
        ImbalanceEnd = 14,


        [Settings("Short-circuit current transformer - start")]
        CircuitTransformerStart = 15,


        [Settings("Short-circuit current transformer - end")]
        CircuitTransformerEnd = 16,


        /// <summary>
        /// 17 and 18 form the phase-independent high/low current pair; per-phase high current uses
        /// 25–30.
        /// </summary>
        [Settings("High current - start")]
        CurrentHighStart = 17,


        [Settings("Low current - end")]
        CurrentLowEnd = 18,


        /// <summary>
        /// 19–24 mark current present while voltage is off, for each phase.
        /// </summary>
        [Settings("Current is on, voltage is off, phase A - start")]
        CurrentVoltageOffStartL1 = 19,


        [Settings("Current is on, voltage is off, phase A - end")]
        CurrentVoltageOffEndL1 = 20,


        [Settings("Current is on, voltage is off, phase B - start")]
        CurrentVoltageOffStartL2 = 21,


        [Settings("Current is on, voltage is off, phase B - end")]
        CurrentVoltageOffEndL2 = 22,


        [Settings("Current is on, voltage is off, phase C - start")]
        CurrentVoltageOffStartL3 = 23,


        [Settings("Current is on, voltage is off, phase C - end")]
        CurrentVoltageOffEndL3 = 24,


        /// <summary>
        /// 25–30 mark high current per phase, in the same start/end order as 1–6.
        /// </summary>
        [Settings("High current, phase A - start")]
        CurrentHighStartL1 = 25,


        [Settings("High current, phase A - end")]
        CurrentHighEndL1 = 26,


        [Settings("High current, phase B - start")]
        CurrentHighStartL2 = 27,


        [Settings("High current, phase B - end")]
        CurrentHighEndL2 = 28,


        [Settings("High current, phase C - start")]
        CurrentHighStartL3 = 29,


        [Settings("High current, phase C - end")]
        CurrentHighEndL3 = 30,



        /// <summary>
        /// 31 is the phaseless current-on, voltage-off condition, labelled as a neutral break; no
        /// member ends it.
        /// </summary>
        [Settings("Current is on, voltage is off (neutral break)")]
        CurrentVoltageOff = 31
    }
}
