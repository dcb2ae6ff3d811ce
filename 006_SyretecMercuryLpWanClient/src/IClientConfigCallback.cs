/*
 * Declares two callback contracts. IClientConfigCallback receives one notification per
 * IClientConfig operation; each returns the result flag and error text plus data specific to that
 * operation. ICommandComplete receives the decoded outcome of a meter command. Every method takes
 * a CommandCompleteParams first, giving the command id, its CommandState, the meter and the
 * header, followed by the payload typed for that command.
 */
using System;
using Syretec.Languages;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.Mercury.LpWan.Client
{
    public interface IClientConfigCallback
    {
        /// <summary>
        /// Connecting hands back configuration entries, the same type that OnReadConfig returns.
        /// </summary>
        void OnConnected(bool result, LocalizedText errorString, ConfigParams[] configParams);

        void OnDisconnected(bool result, LocalizedText errorString);

        /// <summary>
        /// Takes no result or error arguments, unlike every other member here.
        /// </summary>
        void OnConnectionLost();

        void OnRebooted(bool result, LocalizedText errorString);

        void OnReadConfig(bool result, LocalizedText errorString, ConfigParams[] configParams);

        void OnWriteConfig(bool result, LocalizedText errorString);

        void OnSendModemCommand(bool result, LocalizedText errorString, LocalizedText resultString, string answerString);

        /// <summary>
        /// meterTime is nullable, so a meter answer may arrive without a time. The data argument
        /// defaults to null when a caller omits it.
        /// </summary>
        void OnSendMeterCommand(bool result, DateTime? meterTime, string meterSerial, LocalizedText errorString, LocalizedText resultString, byte[] answerBytes, object data = null);

        void OnWriteFirmware(bool result, LocalizedText errorString, FirmwareReceiveParams receiveParams);

        /// <summary>
        /// Same ConnectParams and ConnectState payload as ICommandComplete.OnSetTcpConnect, minus
        /// the command tracking fields.
        /// </summary>
        void OnSetTcpConnect(bool result, LocalizedText errorString, ConnectParams connectParams, ConnectState connectState);
    }

    /// <summary>
    /// The completeParams argument carries the command's state. A consumer reads it to tell success
    /// from a timeout or error before using the payload.
    /// </summary>
    public interface ICommandComplete
    {
        void OnReadMeterState(CommandCompleteParams completeParams, MeterStateParams meterState);

        void OnReadMeterPassport(CommandCompleteParams completeParams, MeterPassport passport);

        void OnReadArchive(CommandCompleteParams completeParams, byte archiveNumber, ArchiveValue[] archiveValues);

        void OnReadInstantaneous(CommandCompleteParams completeParams, InstantaneousValue[] instantValues);

        void OnReadEvents(CommandCompleteParams completeParams, EventsParams eventsParams);

        void OnReadConfiguration(CommandCompleteParams completeParams, ConfigParams[] configParams);

        void OnReadLcdParams(CommandCompleteParams completeParams, LcdParams lcdParams);

        /// <summary>
        /// The tariff schedule arrives as ScheduleParams of byte, whereas the write callbacks
        /// report a WriteScheduleParams.
        /// </summary>
        void OnReadTariffSchedule(CommandCompleteParams completeParams, ScheduleParams<byte> tariffSchedule);

        void OnWriteConfiguration(CommandCompleteParams completeParams, ConfigType[] configTypes);

        void OnWriteTime(CommandCompleteParams completeParams, WriteTimeResultParams resultParams);

        void OnWriteLoadState(CommandCompleteParams completeParams, LoadStateParams loadState);

        /// <summary>
        /// Tariff and push schedule writes both report a start time with the schedule written.
        /// </summary>
        void OnWriteTariffSchedule(CommandCompleteParams completeParams, DateTime startTime, WriteScheduleParams tariffSchedule);

        void OnWritePushSchedule(CommandCompleteParams completeParams, DateTime startTime, WriteScheduleParams pushSchedule);

        void OnWriteInstants(CommandCompleteParams completeParams, Protocol.ValueType[] valueTypes);

        void OnWriteLcdParams(CommandCompleteParams completeParams, LcdValueParams[] lcdValues);

        void OnSendTransparentData(CommandCompleteParams completeParams, TransparentAnswer[] answers);

        void OnSetTcpConnect(CommandCompleteParams completeParams, ConnectParams connectParams, ConnectState connectState);

        void OnWriteFirmware(CommandCompleteParams completeParams, FirmwareReceiveParams receiveParams);

        /// <summary>
        /// Carries no payload beyond the command tracking fields.
        /// </summary>
        void OnReboot(CommandCompleteParams completeParams);
    }
}
