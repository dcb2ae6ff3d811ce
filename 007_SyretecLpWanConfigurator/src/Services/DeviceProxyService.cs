/*
 * Turns the device client's callback-driven operations into awaitable tasks. Each public async
 * method starts an operation on an IDevice through its own AsyncCommand field. That field's
 * Execute blocks a pool thread until the matching IClientConfigCallback method calls Completed, or
 * until the wait from ConnectionOptions runs out. All meter commands answer through the one
 * OnSendMeterCommand callback, so each send first records its kind in _currentMeterCommand and the
 * callback routes the answer by it. Connection loss is passed to the injected handler, and the
 * wait limit is read from the options on every call.
 */
using Syretec.Mercury.LpWan.Client;
using Syretec.Mercury.LpWan.Protocol;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.ValueObjects;
using Syretec.Languages;
using Microsoft.Extensions.Options;
using ValueType = Syretec.Mercury.LpWan.Protocol.ValueType;

namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>
    /// Acts both as the service callers await and as the callback sink the device client reports
    /// into. Each operation kind pairs one AsyncCommand field with one On… callback.
    /// </summary>
    public class DeviceProxyService : IDeviceProxyService, IClientConfigCallback
    {
        /// <summary>
        /// Used only for Debug traces of the callbacks, so a maintainer can follow which answers
        /// arrived and with what result.
        /// </summary>
        readonly Logging.ILogger _logger;
        readonly IConnectionLostHandler _connectionLostHandler;
        /// <summary>
        /// Kept as IOptions and read through .Value on each command, so CommandWaitTimeoutMs uses
        /// the current CallbackWaitTimeout rather than one captured at construction.
        /// </summary>
        readonly IOptions<ConnectionOptions> _connectionOptions;

        public DeviceProxyService(
        IConnectionLostHandler connectionLostHandler,
        IOptions<ConnectionOptions> connectionOptions,
        Logging.ILogger logger)
        {
            // Each dependency is required; a null argument fails construction at once with
            // ArgumentNullException rather than later inside a callback.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _connectionLostHandler = connectionLostHandler ?? throw new ArgumentNullException(nameof(connectionLostHandler));
            _connectionOptions = connectionOptions ?? throw new ArgumentNullException(nameof(connectionOptions));
        }


        #region Exceptions

        /// <summary>
        /// Put on the awaited task when a command was accepted by the device but its callback did
        /// not arrive within CommandWaitTimeoutMs.
        /// </summary>
        public class CommandTimeoutException : Exception
        {
            public CommandTimeoutException() : base("Timeout")
            {
            }
        }

        #endregion


        #region AsyncCommand

        /// <summary>
        /// Holds only the kind of the most recently sent meter command. It is the sole link between
        /// a send and the shared OnSendMeterCommand callback, so an answer is routed to whichever
        /// command was recorded last.
        /// </summary>
        private MeterCommand _currentMeterCommand = default(MeterCommand);

        /// <summary>
        /// Bridges one request/callback pair. Execute sends the request and waits on Event; the
        /// matching callback hands over a value through Completed. One instance serves every call
        /// of its kind, so overlapping calls of that kind share Result and Event.
        /// </summary>
        class AsyncCommand<TResult>
        {
            /// <summary>
            /// Recreated by every Execute, so Completed must not run before the first Execute of
            /// this instance, or Set has no event to signal.
            /// </summary>
            private ManualResetEvent Event { get; set; }
            /// <summary>
            /// Written by Completed before the event is set, and read by the waiter only after it
            /// is released, so the waiter sees the value of the callback that released it.
            /// </summary>
            private TResult Result { get; set; }

            public AsyncCommand()
            {
            }

            /// <summary>
            /// Gets its result in three ways. A failed start faults the task with the device's
            /// message. A started operation either yields the value passed to Completed or faults
            /// with CommandTimeoutException once timeout milliseconds pass, where -1 waits without
            /// limit. Any exception thrown by func faults the task unchanged.
            /// </summary>
            public async Task<TResult> Execute(Func<IDeviceOperationResult> func, int timeout)
            {
                // The pool thread below only sets this source; the caller awaits it afterwards, so
                // the outcome reaches the caller as either a value or a rethrown exception.
                TaskCompletionSource<TResult> tcs = new TaskCompletionSource<TResult>();
                // A fresh unsignaled event per call means a set left over from an earlier call on
                // the old event cannot release this wait.
                Event = new ManualResetEvent(false);

                // The blocking send and WaitOne run on a pool thread, keeping the caller's thread
                // free while the device works.
                await Task.Run(() => {
                    try
                    {
                        // The callback may already fire during this call. Because a
                        // ManualResetEvent stays signaled, the WaitOne below then returns at once
                        // instead of missing it.
                        var opResult = func.Invoke();
                        // IsOk only says the request was accepted; the actual answer comes later
                        // through the callback.
                        if (opResult.IsOk)
                        {
                            // Example: CallbackWaitTimeout 30 gives 30000 ms. With 0, only a
                            // callback that already arrived during func counts; otherwise this
                            // times out immediately.
                            if (Event.WaitOne(timeout))
                            {
                                tcs.SetResult(Result);
                            }
                            else
                            {
                                // A callback arriving after the timeout still stores Result and
                                // sets the event. Before the next Execute that event is dropped
                                // with it; after it, the late value completes the next call, as
                                // callbacks carry no call identity.
                                tcs.SetException(new CommandTimeoutException());
                            }
                        }
                        else
                        {
                            // Nothing is awaited here, because the device did not take the
                            // request, and no callback is expected.
                            tcs.SetException(new Exception(opResult.Message));
                        }
                    }
                    catch(Exception e)
                    {
                        // Exceptions from the send or from the wait are passed through as they
                        // are, not wrapped.
                        tcs.SetException(e);
                    }
                });

                // Task.Run has finished by now, so tcs is already completed and this only unwraps
                // the value or rethrows the stored exception.
                return await tcs.Task;
            }

            /// <summary>
            /// Called from the client's callback thread. It stores the value first and then
            /// signals, in that order, so the woken waiter never reads a stale Result.
            /// </summary>
            public void Completed(TResult result)
            {
                Result = result;
                Event.Set();
            }
        }

        #endregion

        #region Connect
        /// <summary>
        /// Completed only by OnConnected.
        /// </summary>
        private readonly AsyncCommand<DeviceProxyConnectResult> _connectCommand = new AsyncCommand<DeviceProxyConnectResult>();

        /// <summary>
        /// Converts seconds from the options to milliseconds for WaitOne. Any value at or below -1
        /// becomes -1, meaning an unbounded wait. Examples: 5 gives 5000, -3 gives -1, and 0 stays
        /// 0.
        /// </summary>
        private int CommandWaitTimeoutMs =>
            _connectionOptions.Value.CallbackWaitTimeout <= -1
                ? -1
                : _connectionOptions.Value.CallbackWaitTimeout * 1000;

        /// <summary>
        /// Only logs; no pending command is completed here, so a call awaiting some other callback
        /// still ends through that callback or its timeout.
        /// </summary>
        public void OnDisconnected(bool result, LocalizedText errorString)
        {
            _logger.Debug($"{nameof(DeviceProxyService)}.{MethodBase.GetCurrentMethod()?.Name}: result = {result}, errorString = {errorString?.Text}");
        }

        /// <summary>
        /// Hands the loss to the injected handler but completes no AsyncCommand, so any command in
        /// flight ends with CommandTimeoutException once its wait expires.
        /// </summary>
        public void OnConnectionLost()
        {
            _logger.Debug($"{nameof(DeviceProxyService)}.{nameof(OnConnectionLost)}");
            _connectionLostHandler.Handle();
        }

        /// <summary>
        /// Wraps the outcome, error text and any config parameters the device sent, and releases
        /// ConnectAsync.
        /// </summary>
        public void OnConnected(bool result, LocalizedText errorString, ConfigParams[] configParams)
        {
            _logger.Debug($"{nameof(DeviceProxyService)}.{MethodBase.GetCurrentMethod()?.Name}: result = {result}, errorString = {errorString?.Text}");
            _connectCommand.Completed(new DeviceProxyConnectResult(result, errorString?.Text, configParams));
        }

        /// <summary>
        /// The ushort timeout goes to device.Connect itself. The wait for OnConnected is bounded
        /// separately by CommandWaitTimeoutMs.
        /// </summary>
        public async Task<DeviceProxyConnectResult> ConnectAsync(IDevice device, ushort timeout)
        {
            return await _connectCommand.Execute(() => device.Connect(timeout), CommandWaitTimeoutMs);
        }
        #endregion

        #region ReadConfig
        private readonly AsyncCommand<DeviceProxyReadParamsResult> _readCommand = new AsyncCommand<DeviceProxyReadParamsResult>();

        /// <summary>
        /// Releases ReadParamsAsync. A failed read still completes with result false rather than
        /// faulting the task.
        /// </summary>
        public void OnReadConfig(bool result, LocalizedText errorString, ConfigParams[] configParams)
        {
            _logger.Debug($"{nameof(DeviceProxyService)}.{MethodBase.GetCurrentMethod()?.Name}: result = {result}, errorString = {errorString?.Text}");
            _readCommand.Completed(new DeviceProxyReadParamsResult(result, errorString?.Text, configParams));
        }

        /// <summary>
        /// device.ReadConfig is passed as a method group, so it runs on the pool thread inside
        /// Execute.
        /// </summary>
        public async Task<DeviceProxyReadParamsResult> ReadParamsAsync(IDevice device)
        {
            return await _readCommand.Execute(device.ReadConfig, CommandWaitTimeoutMs);
        }

        #endregion

        #region WriteConfig
        /// <summary>
        /// Shared by WriteConfigAsync, FactoryResetAsync and ChangePasswordsAsync. Each
        /// OnWriteConfig callback releases whichever of them is waiting, and all three return the
        /// same result type.
        /// </summary>
        private readonly AsyncCommand<DeviceProxyWriteParamsResult> _writeCommand = new AsyncCommand<DeviceProxyWriteParamsResult>();

        /// <summary>
        /// The only callback that completes the write, factory-reset and password-change
        /// operations; it logs nothing.
        /// </summary>
        public void OnWriteConfig(bool result, LocalizedText errorString)
        {
            _writeCommand.Completed(new DeviceProxyWriteParamsResult(result, errorString?.Text));
        }

        public async Task<DeviceProxyWriteParamsResult> WriteConfigAsync(IDevice device, string password, ConfigParams[] configParams)
        {
            return await _writeCommand.Execute(() => device.WriteConfig(password, configParams), CommandWaitTimeoutMs);
        }


        /// <summary>
        /// Waits on OnWriteConfig, because it shares _writeCommand; no separate callback completes
        /// it.
        /// </summary>
        public async Task<DeviceProxyWriteParamsResult> FactoryResetAsync(IDevice device, string password)
        {
            return await _writeCommand.Execute(() => device.FactoryReset(password), CommandWaitTimeoutMs);
        }

        /// <summary>
        /// Both passwords go to the device in one request, and the answer also arrives through
        /// OnWriteConfig.
        /// </summary>
        public async Task<DeviceProxyWriteParamsResult> ChangePasswordsAsync(IDevice device, string password, string newPassword)
        {
            return await _writeCommand.Execute(() =>  device.ChangePasswords(password, newPassword), CommandWaitTimeoutMs);
        }
        #endregion

        #region ModemCommand
        /// <summary>
        /// Holds the command text only between send and answer, so the callback's log line can name
        /// the command it answers.
        /// </summary>
        private string _currentModemCommandString = string.Empty;

        private readonly AsyncCommand<DeviceProxyExecModemCommandResult> _modemCommand = new AsyncCommand<DeviceProxyExecModemCommandResult>();

        /// <summary>
        /// The command text is recorded inside the lambda, so it is set on the pool thread
        /// immediately before the send and is in place before the callback can arrive.
        /// </summary>
        public async Task<DeviceProxyExecModemCommandResult> ExecModemCommandAsync(IDevice device, string command)
        {
            return await _modemCommand.Execute(() =>
            {
                _currentModemCommandString = command;
                return device.SendModemCommand(_currentModemCommandString);

            }, CommandWaitTimeoutMs);
        }

        /// <summary>
        /// Only answerString reaches the caller. resultString appears in the debug log but is not
        /// copied into the result.
        /// </summary>
        public void OnSendModemCommand(bool result, LocalizedText errorString, LocalizedText resultString, string answerString)
        {
            _logger.Debug($"{nameof(DeviceProxyService)}.{MethodBase.GetCurrentMethod()?.Name}: command={_currentModemCommandString}, result = {result}, errorString = {errorString?.Text}, resultString = {resultString?.Text}, answerString = {answerString}");

            // Cleared before Completed, so a caller released by Completed that sends its next
            // command is not overwritten by this reset.
            _currentModemCommandString = string.Empty;
            _modemCommand.Completed(new DeviceProxyExecModemCommandResult(result, errorString?.Text, answerString));
        }
        #endregion

        #region MeterCommand

        #region ReadMeterStatus
        /// <summary>
        /// Each meter command kind has its own AsyncCommand, and OnSendMeterCommand picks which one
        /// to complete from _currentMeterCommand.
        /// </summary>
        private readonly AsyncCommand<DeviceProxyMeterStatusResult> _readMeterStatusCommand = new AsyncCommand<DeviceProxyMeterStatusResult>();

        /// <summary>
        /// Recording the kind inside the lambda puts it in place before SendMeterCommand can
        /// trigger the callback; the same pattern repeats in every meter method below.
        /// </summary>
        public async Task<DeviceProxyMeterStatusResult> ReadMeterStatusAsync(IDevice device, byte meterNumber)
        {
            return await _readMeterStatusCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.Status;
                return device.SendMeterCommand(meterNumber, _currentMeterCommand);

            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region ReadMeterInstantaneous
        private readonly AsyncCommand<DeviceProxyMeterReadInstantaneousResult> _readMeterInstantaneousCommand = new AsyncCommand<DeviceProxyMeterReadInstantaneousResult>();

        public async Task<DeviceProxyMeterReadInstantaneousResult> ReadMeterInstantaneousAsync(IDevice device, byte meterNumber)
        {
            return await _readMeterInstantaneousCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.ReadInstantaneous;
                return device.SendMeterCommand(meterNumber, _currentMeterCommand);

            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region ReadMeterEnergy

        private readonly AsyncCommand<DeviceProxyMeterReadEnergyResult> _readMeterEnergyCommand = new AsyncCommand<DeviceProxyMeterReadEnergyResult>();

        public async Task<DeviceProxyMeterReadEnergyResult> ReadMeterEnergyAsync(IDevice device, byte meterNumber)
        {
            return await _readMeterEnergyCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.ReadEnergy;
                return device.SendMeterCommand(meterNumber, _currentMeterCommand);

            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region ReadMeterArchive

        private readonly AsyncCommand<DeviceProxyMeterReadArchiveResult> _readMeterArchiveCommand = new AsyncCommand<DeviceProxyMeterReadArchiveResult>();

        /// <summary>
        /// dateRange and the counts travel in a parameter object that carries no command kind, so
        /// setting _currentMeterCommand is what routes the answer to the archive case.
        /// </summary>
        public async Task<DeviceProxyMeterReadArchiveResult> ReadMeterArchiveAsync(IDevice device, byte meterNumber, DateRange dateRange, byte maxCount, byte archiveNumber)
        {
            return await _readMeterArchiveCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.ReadArchive;
                return device.SendMeterCommand(new MeterArchiveCommandParams(meterNumber, dateRange.From, dateRange.To, maxCount, archiveNumber));
                
            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region ReadMeterPassport

        private readonly AsyncCommand<DeviceProxyMeterReadPassportResult> _readMeterPassportCommand = new AsyncCommand<DeviceProxyMeterReadPassportResult>();

        public async Task<DeviceProxyMeterReadPassportResult> ReadMeterPassportAsync(IDevice device, byte meterNumber)
        {
            return await _readMeterPassportCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.ReadPassport;
                return device.SendMeterCommand(meterNumber, _currentMeterCommand);

            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region WriteMeterTimeStart

        private readonly AsyncCommand<DeviceProxyMeterWriteTimeStartResult>
            _writeMeterTimeStartCommand = new AsyncCommand<DeviceProxyMeterWriteTimeStartResult>();

        public async Task<DeviceProxyMeterWriteTimeStartResult> WriteMeterTimeStartAsync(IDevice device, byte meterNumber, string writePassword,
            WriteTimeParams @params)
        {
            return await _writeMeterTimeStartCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.WriteTimeStart;
                // The recorded kind is also passed inside the parameter object, so the device
                // request and the callback routing use the same value.
                return device.SendMeterCommand(new MeterWriteTimeStartCommandParams(meterNumber, _currentMeterCommand, writePassword, @params));
            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region WriteMeterTimeEnd

        private readonly AsyncCommand<DeviceProxyMeterWriteTimeEndResult>
            _writeMeterTimeEndCommand = new AsyncCommand<DeviceProxyMeterWriteTimeEndResult>();

        public async Task<DeviceProxyMeterWriteTimeEndResult> WriteMeterTimeEndAsync(IDevice device, byte meterNumber, string writePassword,
            DateTime time)
        {
            return await _writeMeterTimeEndCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.WriteTimeEnd;
                return device.SendMeterCommand(new MeterWriteTimeEndCommandParams(meterNumber, _currentMeterCommand, writePassword, time));
            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region ReadMeterLoadState
        private readonly AsyncCommand<DeviceProxyMeterReadLoadStateResult> _readMeterLoadStateCommand = new AsyncCommand<DeviceProxyMeterReadLoadStateResult>();

        public async Task<DeviceProxyMeterReadLoadStateResult> ReadMeterLoadStateAsync(IDevice device, byte meterNumber)
        {
            return await _readMeterLoadStateCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.ReadLoadState;
                return device.SendMeterCommand(meterNumber, _currentMeterCommand);

            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region WriteMeterLoadState
        private readonly AsyncCommand<DeviceProxyMeterWriteLoadStateResult> _writeMeterLoadStateCommand = new AsyncCommand<DeviceProxyMeterWriteLoadStateResult>();

        /// <summary>
        /// loadState is sent as given. Reading it back is checked separately in the ReadLoadState
        /// case of OnSendMeterCommand.
        /// </summary>
        public async Task<DeviceProxyMeterWriteLoadStateResult> WriteMeterLoadStateAsync(IDevice device, byte meterNumber, string writePassword,
            bool loadState)
        {
            return await _writeMeterLoadStateCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.WriteLoadState;
                return device.SendMeterCommand(new MeterWriteLoadStateCommandParams(meterNumber, _currentMeterCommand, writePassword, loadState));

            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region ReadMeterPowerLimit

        private readonly AsyncCommand<DeviceProxyMeterReadPowerLimitResult> _readMeterPowerLimitCommand = new AsyncCommand<DeviceProxyMeterReadPowerLimitResult>();

        public async Task<DeviceProxyMeterReadPowerLimitResult> ReadMeterPowerLimitAsync(IDevice device, byte meterNumber)
        {
            return await _readMeterPowerLimitCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.ReadPowerLimit;
                return device.SendMeterCommand(meterNumber, _currentMeterCommand);

            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region WriteMeterPowerLimit

        private readonly AsyncCommand<DeviceProxyMeterWritePowerLimitResult> _writeMeterPowerLimitCommand = new AsyncCommand<DeviceProxyMeterWritePowerLimitResult>();

        /// <summary>
        /// A null duration is passed through to WritePowerLimitCommandParams unchanged.
        /// </summary>
        public async Task<DeviceProxyMeterWritePowerLimitResult> WriteMeterPowerLimitAsync(IDevice device, byte meterNumber, string writePassword,
            ushort value, ushort? duration)
        {
            return await _writeMeterPowerLimitCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.WritePowerLimit;
                return device.SendMeterCommand(new WritePowerLimitCommandParams(meterNumber, _currentMeterCommand, writePassword, value, duration));

            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region ReadMeterTariffSchedule

        private readonly AsyncCommand<DeviceProxyMeterReadTariffScheduleResult> _readMeterTariffScheduleCommand = new AsyncCommand<DeviceProxyMeterReadTariffScheduleResult>();

        public async Task<DeviceProxyMeterReadTariffScheduleResult> ReadMeterTariffScheduleAsync(IDevice device, byte meterNumber)
        {
            return await _readMeterTariffScheduleCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.ReadTariffSchedule;
                return device.SendMeterCommand(meterNumber, _currentMeterCommand);

            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region WriteMeterTariffSchedule

        private readonly AsyncCommand<DeviceProxyMeterWriteTariffScheduleResult> _writeMeterTariffScheduleCommand = new AsyncCommand<DeviceProxyMeterWriteTariffScheduleResult>();

        public async Task<DeviceProxyMeterWriteTariffScheduleResult> WriteMeterTariffScheduleAsync(IDevice device,
            byte meterNumber, string writePassword, DateTime startTime, ScheduleParams<byte> tariffSchedule)
        {
            return await _writeMeterTariffScheduleCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.WriteTariffSchedule;
                return device.SendMeterCommand(new WriteTariffScheduleCommandParams(meterNumber, _currentMeterCommand, writePassword, startTime, tariffSchedule));

            }, CommandWaitTimeoutMs);
        }
        #endregion

        #region ReadMeterEvents

        private readonly AsyncCommand<DeviceProxyMeterReadEventsResult>
            _readMeterEventsCommand = new AsyncCommand<DeviceProxyMeterReadEventsResult>();

        /// <summary>
        /// As with the archive read, the parameter object carries no command kind, so routing
        /// relies on the ReadEvents value set here.
        /// </summary>
        public async Task<DeviceProxyMeterReadEventsResult> ReadMeterEventsAsync(IDevice device, byte meterNumber, DateRange dateRange,
            byte maxCount, JournalType journalType)
        {
            return await _readMeterEventsCommand.Execute(() =>
            {
                _currentMeterCommand = MeterCommand.ReadEvents;
                return device.SendMeterCommand(new MeterEventsCommandParams(meterNumber, dateRange.From, dateRange.To, maxCount, journalType));

            }, CommandWaitTimeoutMs);
        }
        #endregion


        #endregion

        /// <summary>
        /// The single callback for every meter command. It logs the raw answer, then converts the
        /// untyped data into the result type of the recorded command and completes that command's
        /// wait.
        /// </summary>
        public void OnSendMeterCommand(bool result, DateTime? meterTime, string meterSerial, LocalizedText errorString,
            LocalizedText resultString, byte[] answerBytes, object data)
        {
            // Builds a log string with a leading separator. For bytes {1, 2} the accumulator goes
            // "" then ", 1" then ", 1, 2".
            var answerBytesStr = answerBytes == null ? "null" : answerBytes.Aggregate("", (accumulator, b) => $"{accumulator}, {b}");
            _logger.Debug($"{nameof(DeviceProxyService)}.{MethodBase.GetCurrentMethod()?.Name}: result = {result}, meterSerial = {meterSerial}, errorString = {errorString?.Text}" +
                          $", resultString = {resultString?.Text}" +
                          $", answerBytes = {answerBytesStr}");

            // Read and cleared before any wait is completed: the released caller may already record
            // its next command.
            var currentMeterCommand = _currentMeterCommand;
            _currentMeterCommand = default(MeterCommand);
            // A recorded kind matching no case completes nothing, leaving any waiting call to its
            // timeout.
            switch (currentMeterCommand)
            {
                case MeterCommand.Status:
                    // The "as" casts here and below give null for missing or differently typed
                    // data, so the caller gets a result with empty data instead of an exception.
                    _readMeterStatusCommand.Completed(new DeviceProxyMeterStatusResult(result, meterTime, meterSerial, data as MeterStateParams?, errorString?.Text));
                    break;
                case MeterCommand.ReadInstantaneous:
                    _readMeterInstantaneousCommand.Completed(new DeviceProxyMeterReadInstantaneousResult(result, meterTime, meterSerial, data as System.Collections.Generic.IEnumerable<InstantaneousValue>,  errorString?.Text));
                    break;
                case MeterCommand.ReadEnergy:
                    _readMeterEnergyCommand.Completed(new DeviceProxyMeterReadEnergyResult(result, meterTime, meterSerial, data as System.Collections.Generic.IEnumerable<InstantaneousValue>, errorString?.Text));
                    break;
                case MeterCommand.ReadArchive:
                    _readMeterArchiveCommand.Completed(new DeviceProxyMeterReadArchiveResult(result, meterTime, meterSerial, data as System.Collections.Generic.IEnumerable<ArchiveValue>, errorString?.Text));
                    break;
                case MeterCommand.ReadPassport:
                    // A direct cast throws on data of another type before Completed runs, so the
                    // waiting read ends by timeout. The same holds for the other direct casts
                    // below.
                    _readMeterPassportCommand.Completed(new DeviceProxyMeterReadPassportResult(result, meterTime, meterSerial, (MeterPassport)data, errorString?.Text));
                    break;
                case MeterCommand.WriteTimeStart:
                    _writeMeterTimeStartCommand.Completed(new DeviceProxyMeterWriteTimeStartResult(result, meterTime, meterSerial, (WriteTimeParams?)data, errorString?.Text));
                    break;
                case MeterCommand.WriteTimeEnd:
                    _writeMeterTimeEndCommand.Completed(new DeviceProxyMeterWriteTimeEndResult(result, meterTime, meterSerial, (WriteTimeResultParams?)data, errorString?.Text));
                    break;
                case MeterCommand.ReadLoadState:
                    // Load state is not taken from a dedicated data type. It is extracted from the
                    // value list as the entry with value type 203.
                    var loadState = data as System.Collections.Generic.IEnumerable<InstantaneousValue>;
                    // Every validation failure below completes the wait with result false and
                    // "Unexpected answer", so the caller gets a definite answer instead of a
                    // timeout.
                    void RaiseException() => _readMeterLoadStateCommand.Completed(new DeviceProxyMeterReadLoadStateResult(false, null, null, null, "Unexpected answer"));
                    if(loadState == null || !loadState.Any(v => v.ValueType ==(ValueType) 203))
                    {
                        RaiseException();
                        break;
                    }
                    // First takes the earliest entry with type 203 if several are present; Any
                    // above guarantees one exists.
                    var loadStateValue = loadState.First(v => v.ValueType == (ValueType)203);
                    // Exactly one reading is accepted; an empty or multi-valued entry counts as an
                    // unexpected answer.
                    if(loadStateValue.Values.Length != 1)
                    {
                        RaiseException();
                        break;
                    }
                    double loadStateDouble =loadStateValue.Values[0];
                    LoadState distanceConnectState = default(LoadState);
                    try
                    {
                        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 1.4
                        // becomes 1 and 2.5 becomes 2. NaN or an out-of-range value throws and
                        // lands in the catch below.
                        var cDistanceConnectState = Convert.ToInt32(loadStateDouble);
                        // The rounded number must name a defined LoadState member, so an arbitrary
                        // device value cannot be cast into the enum.
                        if (!Enum.IsDefined(typeof(LoadState), cDistanceConnectState))
                        {
                            RaiseException();
                            break;
                        }
                        distanceConnectState = (LoadState)cDistanceConnectState;
                    }
                    catch
                    {
                        RaiseException();
                        // The catch completes the wait and then leaves the whole callback, since
                        // nothing follows the switch.
                        return;
                    }
                    // The enum's default member is rejected as well, so only non-default defined
                    // states reach the caller.
                    if (distanceConnectState == default(LoadState))
                    {
                        RaiseException();
                        break;
                    }
                    // The caller receives a bool, true only for LoadOn; every other accepted state
                    // maps to false.
                    _readMeterLoadStateCommand.Completed(new DeviceProxyMeterReadLoadStateResult(result, meterTime, meterSerial, distanceConnectState == LoadState.LoadOn, errorString?.Text));
                    break;
                case MeterCommand.WriteLoadState:
                    _writeMeterLoadStateCommand.Completed(new DeviceProxyMeterWriteLoadStateResult(result, meterTime, meterSerial, (LoadStateParams?)data, errorString?.Text));
                    break;
                case MeterCommand.ReadPowerLimit:
                    var powerLimit = data as System.Collections.Generic.IEnumerable<InstantaneousValue>;
                    void RaisePowerLimitException() => _readMeterPowerLimitCommand.Completed(new DeviceProxyMeterReadPowerLimitResult(false, null, null, null, null, "Unexpected answer"));
                    // Both the type 205 and type 206 entries must be present, or the read fails
                    // with "Unexpected answer".
                    if (powerLimit == null || !powerLimit.Any(v => v.ValueType == (ValueType) 205) || !powerLimit.Any(v => v.ValueType == (ValueType)206)) 
                    {
                        RaisePowerLimitException();
                        break;
                    }
                    
                    var powerLimitValue = powerLimit.First(v => v.ValueType == (ValueType)205);
                    var powerLimitTimeValue = powerLimit.First(v => v.ValueType == (ValueType)206);
                    // Each entry must carry exactly one value, the same rule as for the load
                    // state.
                    if(powerLimitValue.Values.Length != 1 || powerLimitTimeValue.Values.Length != 1)
                    {
                        RaisePowerLimitException();
                        break;
                    }
                    // Convert.ToUInt16 rounds, so 12.6 gives 13. A value below 0 or above 65535
                    // throws OverflowException here before Completed is called.
                    _readMeterPowerLimitCommand.Completed(new DeviceProxyMeterReadPowerLimitResult(result, meterTime, meterSerial, Convert.ToUInt16(powerLimitValue.Values[0]), Convert.ToUInt16(powerLimitTimeValue.Values[0]), errorString?.Text));
                    break;
                case MeterCommand.WritePowerLimit:
                    _writeMeterPowerLimitCommand.Completed(new DeviceProxyMeterWritePowerLimitResult(result, meterTime, meterSerial, (ValueType[])data, errorString?.Text));
                    break;
                case MeterCommand.ReadTariffSchedule:
                    _readMeterTariffScheduleCommand.Completed(new DeviceProxyMeterReadTariffScheduleResult(result, meterTime, meterSerial, data as ScheduleParams<byte>?, errorString?.Text));
                    break;
                case MeterCommand.WriteTariffSchedule:
                    // A null from the "as" cast is passed on as a null result object, not reported
                    // as an error.
                    var tariffScheduleResult = data as WriteTariffScheduleCommandResult;
                    _writeMeterTariffScheduleCommand.Completed(new DeviceProxyMeterWriteTariffScheduleResult(result, meterTime, meterSerial, tariffScheduleResult, errorString?.Text));
                    break;
                case MeterCommand.ReadEvents:
                    _readMeterEventsCommand.Completed(new DeviceProxyMeterReadEventsResult(result, meterTime, meterSerial, data as EventsParams, errorString?.Text));
                    break;
            }
        }

        #region SetTcpConnect
        public void OnSetTcpConnect(bool result, LocalizedText errorString, ConnectParams connectParams, ConnectState connectState)
        {
        }
        #endregion

        #region Reboot

        private readonly AsyncCommand<DeviceProxyRebootResult> _rebootCommand = new AsyncCommand<DeviceProxyRebootResult>();

        /// <summary>
        /// The password is passed to device.Reboot, and the wait is released by OnRebooted.
        /// </summary>
        public async Task<DeviceProxyRebootResult> RebootAsync(IDevice device, string password)
        {
            return await _rebootCommand.Execute(() => device.Reboot(password), CommandWaitTimeoutMs);
        }

        /// <summary>
        /// Releases RebootAsync with the outcome and any error text.
        /// </summary>
        public void OnRebooted(bool result, LocalizedText errorString)
        {
            _logger.Debug($"{nameof(DeviceProxyService)}.{MethodBase.GetCurrentMethod()?.Name}: result = {result}, errorString = {errorString?.Text}");
            _rebootCommand.Completed(new DeviceProxyRebootResult(result, errorString?.Text));
        }


        #endregion

        #region WriteFirmware

        private readonly AsyncCommand<DeviceProxyWriteFirmwareResult> _writeFirmwareCommand = new AsyncCommand<DeviceProxyWriteFirmwareResult>();

        /// <summary>
        /// Two modes, chosen by dataParams.AnswerRequired: either await OnWriteFirmware, or take
        /// the immediate reply of WriteFirmware as the result.
        /// </summary>
        public async Task<DeviceProxyWriteFirmwareResult> WriteFirmwareAsyc(IDevice device, string password, FirmwareDataParams dataParams)
        {
            // Only this branch waits for a callback, and only its result can carry
            // FirmwareReceiveParams.
            if (dataParams.AnswerRequired) return await _writeFirmwareCommand.Execute(() => device.WriteFirmware(password, dataParams), CommandWaitTimeoutMs);

            // Here the send runs on the caller's thread with no wait. The source turns a thrown
            // exception into a faulted task, so callers observe both modes the same way.
            var tcs = new TaskCompletionSource<DeviceProxyWriteFirmwareResult>();
            try
            {
                var answer = device.WriteFirmware(password, dataParams);
                // IsOk and Message of the immediate reply become the result, so a rejected block
                // comes back as result false with the device's message, not as an exception.
                tcs.SetResult(new DeviceProxyWriteFirmwareResult(answer.IsOk, answer.Message));
            }
            catch (Exception e)
            {
                tcs.SetException(e);
            }

            return await tcs.Task;
        }

        public void OnWriteFirmware(bool result, LocalizedText errorString, FirmwareReceiveParams receiveParams)
        {
            _logger.Debug($"{nameof(DeviceProxyService)}.{MethodBase.GetCurrentMethod()?.Name}: result = {result}, errorString = {errorString?.Text}");
            // receiveParams from the device is carried into the result; it is available only when
            // AnswerRequired was set.
            _writeFirmwareCommand.Completed(new DeviceProxyWriteFirmwareResult(result, errorString?.Text, receiveParams));
        }

        #endregion
    }
}
