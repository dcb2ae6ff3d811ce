/*
 * Declares the option sets a client picks from: how configuration mode is entered, which modem
 * command to send and which meter command to send. ModemCommandParams pairs a predefined modem
 * command with a free-form command string, matching the two SendModemCommand variants of
 * IClientConfig.
 */
using Syretec.Languages;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Client
{
    public enum LpWanConfigMode
    {
        /// <summary>
        /// Every member carries a Settings attribute whose argument is nameof of that member.
        /// Renaming a member therefore changes the attribute string as well.
        /// </summary>
        [Settings(nameof(None))]
        None,

        [Settings(nameof(RebootMeter))]
        RebootMeter,

        [Settings(nameof(OpticalPort))]
        OpticalPort,

        [Settings(nameof(SCEF))]
        SCEF,
    }

    /// <summary>
    /// Members take implicit values from 0 in declaration order, so None is the default value.
    /// Inserting a member shifts the numeric value of every member after it.
    /// </summary>
    public enum ModemCommand
    {
        [Settings(nameof(None))]
        None,

        [Settings(nameof(Status))]
        Status,

        [Settings(nameof(SignalQuality))]
        SignalQuality,

        [Settings(nameof(RegistrationStatus))]
        RegistrationStatus,
    }

    public struct ModemCommandParams
    {
        public ModemCommand Command;

        /// <summary>
        /// Free text beside Command; SendModemCommand2 takes a string, while SendModemCommand takes
        /// only the enum.
        /// </summary>
        public string CommandString;
    }

    /// <summary>
    /// Used by the SendMeterCommand overload that takes a meter number. Members pair up as Read and
    /// Write operations on time, load state, power limit and tariff schedule. None is 0 and is the
    /// default.
    /// </summary>
    public enum MeterCommand
    {
        [Settings(nameof(None))]
        None,

        [Settings(nameof(Status))]
        Status,

        [Settings(nameof(ReadInstantaneous))]
        ReadInstantaneous,

        [Settings(nameof(ReadEnergy))]
        ReadEnergy,

        [Settings(nameof(ReadArchive))]
        ReadArchive,

        [Settings(nameof(ReadPassport))]
        ReadPassport,

        [Settings(nameof(WriteTimeStart))]
        WriteTimeStart,

        [Settings(nameof(WriteTimeEnd))]
        WriteTimeEnd,

        [Settings(nameof(ReadLoadState))]
        ReadLoadState,

        [Settings(nameof(WriteLoadState))]
        WriteLoadState,

        [Settings(nameof(ReadPowerLimit))]
        ReadPowerLimit,

        [Settings(nameof(WritePowerLimit))]
        WritePowerLimit,

        [Settings(nameof(ReadTariffSchedule))]
        ReadTariffSchedule,

        [Settings(nameof(WriteTariffSchedule))]
        WriteTariffSchedule,

        [Settings(nameof(ReadEvents))]
        ReadEvents,
    }
}
