/*
 * Reactive-power threshold event codes: 1 marks the start of a threshold condition and 2 its end;
 * None is 0, the default.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// События по реактивной мощности
    /// </summary>
    public enum EventReactivePowerType
    {
        [Settings("None")]

        None = 0,

        [Settings("Threshold, reactive power - start")]
        ThresholdReactivePowerStart = 1,


        [Settings("Threshold, reactive power - end")]
        ThresholdReactivePowerEnd = 2

    }
}
