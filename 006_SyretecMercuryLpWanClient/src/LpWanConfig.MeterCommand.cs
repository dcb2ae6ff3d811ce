using System;
using System.Diagnostics;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types;
using ValueType = Syretec.Mercury.LpWan.Protocol.ValueType;

namespace Syretec.Mercury.LpWan.Client
{
    public partial class LpWanConfig
    {
        /// <summary>
        /// The four energy directions that ReadEnergy requests together.
        /// </summary>
        private static readonly ValueType[] EnergyValueTypes =
        {
            ValueType.EnergyActiveImport, ValueType.EnergyActiveExport, ValueType.EnergyReactiveImport, ValueType.EnergyReactiveExport
        };


        //
        // OnSendMeterCommand
        //
        // Parameters:
        //      state               - state (MeterCommandParams)
        //
        private void OnSendMeterCommand(object state)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnSendMeterCommand, State={0}", Utils.ValueToStr(state));
                // A state that is not a MeterCommandParams throws here and is reported through the
                // catch below as an answer error.
                var commandParams = (MeterCommandParams)state;
                // An unknown command throws ArgumentException in CreateMeterCommand and also ends
                // in the catch.
                var cmd = CreateMeterCommand(commandParams);                                                // Создаем команду
                // Meter commands are addressed by the meter number in decimal text, as in
                // OnSendMeterCommand2.
                SendCommand(cmd, _configParams.AnswerTimeout * ConnectTimeout, commandParams.MeterNumber.ToString(), out var serialNumber, out var answer);
                // No answer bytes counts as a timeout. The callback gets no meter time, serial or
                // answer.
                if (Utils.Length(answer) == 0)                                                              // Ответ не был получен
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnSendMeterCommand - Fail, Answer timeout");
                    _configParams.ConfigCallback.OnSendMeterCommand(false, null, null, LocalizedTextHelper.ErrorAnswerTimeout, null, null, null);
                    return;
                }
                // A decode failure still passes the raw answer to the callback.
                if (!DecodeMeterAnswer(commandParams.Command, answer, out var commandHeader, out var data))  // Пытаемся декодировать ответ
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnSendMeterCommand - Fail, Decode error");
                    _configParams.ConfigCallback.OnSendMeterCommand(false, null, null, LocalizedTextHelper.ErrorAnswerDecode, null, answer, null);
                    return;
                }
                // The answer decoded but carries an error: the meter time and serial are reported,
                // with no data.
                if (commandHeader.ErrorCode != ErrorCode.NoError)                                          // В ответе присутствует ошибка
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnSendMeterCommand - Fail, Answer error, ErrorCode={0}", commandHeader.ErrorCode);
                    _configParams.ConfigCallback.OnSendMeterCommand(false, commandHeader.DateTime, serialNumber, LocalizedTextHelper.ErrorAnswerError, null, answer, null);
                    return;
                }
                // The only success path. data is the object DecodeMeterAnswer built for this
                // command.
                _configParams.ConfigCallback.OnSendMeterCommand(true, commandHeader.DateTime, serialNumber, null, null, answer, data);
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnSendMeterCommand - OK");
            }
            catch (Exception ex)
            {
                // Any exception becomes one failure callback without answer or data.
                _log.LogException(ex, "LpWanConfig.OnSendMeterCommand");
                _configParams.ConfigCallback.OnSendMeterCommand(false, null, null, LocalizedTextHelper.ErrorAnswerError, null, null, null);
            }
        }


        //
        // CreateMeterCommand - the protocol request for a meter command
        //
        private byte[] CreateMeterCommand(MeterCommandParams commandParams)
        {
            // A write command's own password wins. Otherwise, and for read commands, the
            // configured write password is used.
            var password = (commandParams as MeterWriteCommandParams)?.WritePassword ?? _configParams.PasswordWrite;
            // Each case casts to the parameter type its command needs, and a mismatched type
            // throws InvalidCastException.
            switch (commandParams.Command)
            {
                case MeterCommand.Status:
                    return _protocol.CommandReadMeterState();
                case MeterCommand.ReadInstantaneous:
                    return _protocol.CommandAllInstantaneous();
                case MeterCommand.ReadEnergy:
                    return _protocol.CommandReadInstantaneous(EnergyValueTypes);
                case MeterCommand.ReadArchive:
                    var archive = (MeterArchiveCommandParams)commandParams;
                    return _protocol.CommandReadArchive(archive.StartTime, archive.EndTime, archive.MaxCount, archive.ArchiveNumber);
                case MeterCommand.ReadPassport:
                    return _protocol.CommandReadMeterPassport();
                case MeterCommand.WriteTimeStart:
                    return _protocol.CommandWriteTimeStart(password, ((MeterWriteTimeStartCommandParams)commandParams).Params);
                case MeterCommand.WriteTimeEnd:
                    return _protocol.CommandWriteTimeEnd(password, ((MeterWriteTimeEndCommandParams)commandParams).Time);
                case MeterCommand.ReadLoadState:
                    // The load state is read as a single instantaneous value.
                    return _protocol.CommandReadInstantaneous(new[] { ValueType.LoadState });
                case MeterCommand.WriteLoadState:
                    // true switches the load on, false switches it off.
                    var loadState = ((MeterWriteLoadStateCommandParams)commandParams).LoadState ? LoadState.LoadOn : LoadState.LoadOff;
                    return _protocol.CommandWriteLoadState(password, new LoadStateParams { LoadState = loadState });
                case MeterCommand.ReadPowerLimit:
                    // Reads the limit and its period as the same pair that WritePowerLimit writes.
                    return _protocol.CommandReadInstantaneous(new[] { ValueType.PowerLimitActiveImport, ValueType.PowerLimitPeriodActiveImport });
                case MeterCommand.WritePowerLimit:
                    // A limit without a duration is written with the duration 0: no expiry.
                    var powerLimit = (WritePowerLimitCommandParams)commandParams;
                    return _protocol.CommandWriteInstants(password, new[]
                    {
                        new InstantaneousValue { ValueType = ValueType.PowerLimitActiveImport, Values = new double[] { powerLimit.Value } },
                        new InstantaneousValue { ValueType = ValueType.PowerLimitPeriodActiveImport, Values = new double[] { powerLimit.Duration ?? 0 } }
                    });
                case MeterCommand.ReadTariffSchedule:
                    return _protocol.CommandReadTariffSchedule();
                case MeterCommand.WriteTariffSchedule:
                    var schedule = (WriteTariffScheduleCommandParams)commandParams;
                    return _protocol.CommandWriteTariffSchedule(password, schedule.StartTime, schedule.TariffSchedule);
                case MeterCommand.ReadEvents:
                    var events = (MeterEventsCommandParams)commandParams;
                    return _protocol.CommandReadEvents(events.StartTime, events.EndTime, events.MaxCount, events.JournalType);
                default:
                    throw new ArgumentException("LpWanConfig.CreateMeterCommand, Unknown command " + commandParams.Command);
            }
        }


        //
        // DecodeMeterAnswer - the header and the data of the answer, as OnSendMeterCommand hands it on
        //
        private bool DecodeMeterAnswer(MeterCommand command, byte[] answer, out CommandHeaderFromMeter header, out object data)
        {
            bool result;
            // A command needs a case here and in CreateMeterCommand. Without one, only the header
            // is decoded.
            switch (command)
            {
                case MeterCommand.Status:
                    result = _protocol.DecodeMeterState(answer, out header, out var meterState);
                    data = meterState;
                    break;
                case MeterCommand.ReadInstantaneous:
                case MeterCommand.ReadEnergy:
                case MeterCommand.ReadLoadState:
                case MeterCommand.ReadPowerLimit:
                    result = _protocol.DecodeInstantaneous(answer, out header, out var instantValues);
                    data = instantValues;
                    break;
                case MeterCommand.ReadArchive:
                    // The second output of DecodeArchive is discarded; only the values are passed
                    // on.
                    result = _protocol.DecodeArchive(answer, out header, out _, out var archiveValues);
                    data = archiveValues;
                    break;
                case MeterCommand.ReadPassport:
                    result = _protocol.DecodeMeterPassport(answer, out header, out var passport);
                    data = passport;
                    break;
                case MeterCommand.WriteTimeStart:
                    result = _protocol.DecodeWriteTimeStart(answer, out header, out var timeParams);
                    data = timeParams;
                    break;
                case MeterCommand.WriteTimeEnd:
                    result = _protocol.DecodeWriteTimeEnd(answer, out header, out var timeResult);
                    data = timeResult;
                    break;
                case MeterCommand.WriteLoadState:
                    result = _protocol.DecodeWriteLoadState(answer, out header, out var loadState);
                    data = loadState;
                    break;
                case MeterCommand.WritePowerLimit:
                    result = _protocol.DecodeWriteInstants(answer, out header, out var valueTypes);
                    data = valueTypes;
                    break;
                case MeterCommand.ReadTariffSchedule:
                    result = _protocol.DecodeTariffSchedule(answer, out header, out var tariffSchedule);
                    data = tariffSchedule;
                    break;
                case MeterCommand.WriteTariffSchedule:
                    result = _protocol.DecodeWriteTariffSchedule(answer, out header, out var startTime, out var writeSchedule);
                    // Start time and schedule are bundled into one object because the callback
                    // takes a single data value.
                    data = new WriteTariffScheduleCommandResult(startTime, writeSchedule);
                    break;
                case MeterCommand.ReadEvents:
                    result = _protocol.DecodeEvents(answer, out header, out var eventsParams);
                    data = eventsParams;
                    break;
                default:
                    // Only the header is checked, and data stays null.
                    result = _protocol.DecodeHeader(answer, out header);
                    data = null;
                    break;
            }
            return result;
        }
    }
}
