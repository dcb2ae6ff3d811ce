/*
 * Receives decoded meter data, which is state, passport, archive values, instantaneous values and
 * events. Unlike ICommandComplete, these methods carry no command id or command state.
 */
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.Mercury.LpWan.Client
{
    public interface IReceiveData
    {
        void OnMeterState(ReceiveCommandParams commandParams, MeterStateParams meterState);

        void OnMeterPassport(ReceiveCommandParams commandParams, MeterPassport passport);

        /// <summary>
        /// The archive number is a byte, so it ranges from 0 to 255.
        /// </summary>
        void OnArchive(ReceiveCommandParams commandParams, byte archiveNumber, ArchiveValue[] archiveValues);

        void OnInstants(ReceiveCommandParams commandParams, InstantaneousValue[] instantValues);

        void OnEvents(ReceiveCommandParams commandParams, EventsParams eventsParams);
    }
}
