/*
 * Power-supply and consumer-switching event codes, with explicit values 0 to 17 and no gaps. The
 * on/off order is not uniform: 1 is power off and 2 power on, whereas 16 is reserve power on and
 * 17 reserve power off.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// События подачи энергии
    /// </summary>
    public enum EventPowerSupplyType
    {

        [Settings("None")]

        None = 0,



        [Settings("Power off")]
        PowerOff = 1,


        [Settings("Power on")]
        PowerOn = 2,


        /// <summary>
        /// 3–7 switch the consumer remotely or locally; 5 marks that switching on is enabled.
        /// </summary>
        [Settings("Consumer off, remote")]
        ConsumerOffRemote = 3,


        [Settings("Consumer on, remote")]
        ConsumerOnRemote = 4,


        [Settings("Enable consumer on")]
        ConsumerOnEnable = 5,


        [Settings("Consumer off, local")]
        ConsumerOffLocal = 6,


        [Settings("Consumer on, local")]
        ConsumerOnLocal = 7,


        /// <summary>
        /// 8–15 switch the consumer off for a cause named in the label; only 12 switches it back
        /// on, when high voltage ends.
        /// </summary>
        [Settings("Consumer off, power limit")]
        ConsumerOffPowerLimit = 8,


        [Settings("Consumer off, high current")]
        ConsumerOffHighCurrent = 9,


        [Settings("Consumer off, magnetic field")]
        ConsumerOffMagneticField = 10,


        [Settings("Consumer off, high voltage")]
        ConsumerOffHighVoltage = 11,


        [Settings("Consumer on, high voltage end")]
        ConsumerOnHighVoltageEnd = 12,


        [Settings("Consumer off, current is on, voltage is off")]
        ConsumerOffCurrentOnVoltageOff = 13,


        [Settings("Consumer off, current imbalance")]
        ConsumerOffCurrentImbalance = 14,


        [Settings("Consumer off, temperature")]
        ConsumerOffTemperature = 15,


        [Settings("Reserve power on")]
        ReservePowerOn = 16,


        [Settings("Reserve power off")]
        ReservePowerOff = 17

    }
}
