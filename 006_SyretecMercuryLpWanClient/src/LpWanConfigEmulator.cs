/*
 * Emulates a controller behind the client configuration interface without any real link. Each
 * public command checks its arguments, checks under a lock that a connection has finished, clears
 * that command's completion flag, starts a background task and returns true at once. The task
 * polls every 100 ms until either the flag is set elsewhere (Dispose sets all of them) or the
 * configured delay passes. It then sets the flag and reports through the configured callback:
 * failure if an ErrorString is configured, success otherwise. Connect must finish before other
 * commands are accepted, and Disconnect or Reboot clear the connection, so Connect is needed again
 * after them.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Languages;
using Syretec.Types;
using Syretec.Types.Log;

namespace Syretec.Mercury.LpWan.Client
{
    // эмулятор работы контроллера
    public class LpWanConfigEmulator : IClientConfig, IDisposable
    {
        /// <summary>
        /// Serializes the connection check, the flag changes and the task start inside each public
        /// command, so two callers cannot interleave between checking the connection and changing
        /// it. The background tasks never take this lock and touch the flags only through
        /// Interlocked.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Supplies the emulated delays in seconds, the optional error text that turns every
        /// outcome into a failure, the canned result and answer values, and the callback that
        /// receives each outcome.
        /// </summary>
        private readonly LpWanConfigEmulatorParams _configEmulator;
        private readonly ILog _log;

        /// <summary>
        /// Starts as the configured parameters and is replaced by WriteConfig under the lock;
        /// whichever array is current when OnConnect or OnReadConfig finishes is handed to the
        /// success callback.
        /// </summary>
        private ConfigParams[] _configParams;

        /// <summary>
        /// Completion flags, one per operation: 0 means an operation was started and has not
        /// finished, nonzero means finished or cancelled. They are ints rather than bools so
        /// Interlocked can read and swap them; _connectComplete also serves as the "connected"
        /// state that the other commands check.
        /// </summary>
        private int _connectComplete;
        private int _disconnectComplete;
        private int _rebootComplete;
        private int _readConfigComplete;
        private int _writeConfigComplete;
        private int _sendModemCommandComplete;
        private int _sendMeterCommandComplete;

        /// <summary>
        /// Only stores references from the parameter object; no task runs and every flag is 0, so
        /// all commands except Connect are refused until a Connect has finished.
        /// </summary>
        public LpWanConfigEmulator(LpWanConfigEmulatorParams configEmulator)
        {
            _configEmulator = configEmulator;
            _configParams = configEmulator.ConfigParams;
            _log = configEmulator.Log;
        }

        /// <summary>
        /// Setting every flag makes each polling task leave its loop at its next check, within
        /// about 100 ms, without calling the callback.
        /// </summary>
        public void Dispose()
        {
            try
            {
                SetComplete(ref _connectComplete, true);
                SetComplete(ref _disconnectComplete, true);
                SetComplete(ref _rebootComplete, true);
                SetComplete(ref _readConfigComplete, true);
                SetComplete(ref _writeConfigComplete, true);
                SetComplete(ref _sendModemCommandComplete, true);
                SetComplete(ref _sendMeterCommandComplete, true);
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(Dispose));
            }
        }

        /// <summary>
        /// Returns true as soon as the emulated connect is started; the real outcome arrives later
        /// through the callback's OnConnected. A false return means the request was refused, and
        /// errorString then says why.
        /// </summary>
        public bool Connect(ushort timeout, out LocalizedText errorString)
        {
            // Cleared first so the catch block can tell a validation error, which already set a
            // localized text, from an unexpected exception, which gets its message wrapped
            // instead.
            errorString = null;
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(Connect) + ", Timeout={0}", timeout);
                }

                // A zero timeout is refused; any other value is only logged, and the emulated
                // delay comes from ConnectTime rather than from this argument.
                if (timeout == 0)
                {
                    errorString = LocalizedTextHelper.ErrorIncorrectParams;
                    throw new Exception(errorString.Text);
                }

                lock (_lock)
                {
                    // Connect does not require being disconnected. Calling it again restarts the
                    // wait, and if an earlier OnConnect task is still polling, whichever task
                    // finishes first sets the flag and the other sees it set and exits without a
                    // callback.
                    SetComplete(ref _connectComplete, false);
                    // The state is null because the task needs no argument; StartNew queues
                    // OnConnect on the default scheduler, where Thread.Sleep holds a pool thread
                    // for the whole delay.
                    Task.Factory.StartNew(OnConnect, null);
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(Connect) + " - OK");
                }
                return true;
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(Connect));
                // Keeps a localized error set before the throw; only exceptions from elsewhere,
                // such as the logger, fall back to their raw message.
                if (errorString is null)
                {
                    errorString = new LocalizedText(e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Needs a finished connection. It returns true once the emulated disconnect is started,
        /// and the outcome later comes through OnDisconnected after CommandTime seconds.
        /// </summary>
        public bool Disconnect(out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(Disconnect));
                }

                lock (_lock)
                {
                    // Refuses the command while Connect is still pending or after a Disconnect or
                    // Reboot; the flag is read atomically through GetComplete.
                    if (!GetComplete(ref _connectComplete))
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }

                    // The disconnect flag is cleared before the task starts, so the task's first
                    // check does not see it set and exit early.
                    SetComplete(ref _disconnectComplete, false);
                    // Clearing the connected flag at once makes any command issued during the
                    // disconnect delay fail with the not-connected error, even before the callback
                    // fires.
                    SetComplete(ref _connectComplete, false);
                    Task.Factory.StartNew(OnDisconnect, null);
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(Disconnect) + " - OK");
                }
                return true;
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(Disconnect));
                if (errorString is null)
                {
                    errorString = new LocalizedText(e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Works like Disconnect: it needs a connection, drops it immediately and reports through
        /// OnRebooted after CommandTime seconds. Nothing sets the connected flag again after the
        /// reboot, so the caller must Connect anew.
        /// </summary>
        public bool Reboot(out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(Reboot));
                }

                lock (_lock)
                {
                    if (!GetComplete(ref _connectComplete))
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }

                    SetComplete(ref _rebootComplete, false);
                    SetComplete(ref _connectComplete, false);
                    Task.Factory.StartNew(OnReboot, null);
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(Reboot) + " - OK");
                }
                return true;
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(Reboot));
                if (errorString is null)
                {
                    errorString = new LocalizedText(e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Needs a connection and, after CommandTime seconds, reports through OnReadConfig whatever
        /// _configParams holds at that moment, including parameters written by WriteConfig.
        /// </summary>
        public bool ReadConfig(out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(ReadConfig));
                }

                lock (_lock)
                {
                    if (!GetComplete(ref _connectComplete))
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }

                    // Unlike Disconnect and Reboot, this leaves the connected flag set, so other
                    // commands remain accepted while the read is pending.
                    SetComplete(ref _readConfigComplete, false);
                    Task.Factory.StartNew(OnReadConfig, null);
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(ReadConfig) + " - OK");
                }
                return true;
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(ReadConfig));
                if (errorString is null)
                {
                    errorString = new LocalizedText(e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Replaces the stored configuration immediately, while the success report arrives later.
        /// clearConfig is only logged; the emulation stores configParams in either case.
        /// </summary>
        public bool WriteConfig(bool clearConfig, ConfigParams[] configParams, out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(WriteConfig) + ", ClearConfig={0}, ConfigParams={1}", clearConfig, configParams.ValueToStr());
                }

                lock (_lock)
                {
                    if (!GetComplete(ref _connectComplete))
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }

                    SetComplete(ref _writeConfigComplete, false);
                    // The caller's array reference is stored, not copied, so later changes the
                    // caller makes to its elements are seen by later connects and reads.
                    _configParams = configParams;
                    Task.Factory.StartNew(OnWriteConfig, null);
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(WriteConfig) + " - OK");
                }
                return true;
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(WriteConfig));
                if (errorString is null)
                {
                    errorString = new LocalizedText(e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Validates an enum command, then emulates sending it to the modem. The result comes
        /// through OnSendModemCommand with the configured ResultString and AnswerString, not with
        /// anything derived from the command.
        /// </summary>
        public bool SendModemCommand(ModemCommand command, out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(SendModemCommand) + ", Command={0}", command.ValueToStr());
                }

                // Refuses None and any numeric value not declared in ModemCommand, for example a
                // value cast from an int with no matching member.
                if (command == ModemCommand.None || !Enum.IsDefined(typeof(ModemCommand), command))
                {
                    errorString = LocalizedTextHelper.ErrorIncorrectParams;
                    throw new Exception(errorString.Text);
                }

                lock (_lock)
                {
                    if (!GetComplete(ref _connectComplete))
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }

                    SetComplete(ref _sendModemCommandComplete, false);
                    // The command is passed as task state only so OnSendModemCommand can log it.
                    // This overload and SendModemCommand2 share one flag and one task method, so
                    // if a second modem command starts before the first reports, the first task to
                    // finish sets the shared flag and the other exits without a callback.
                    Task.Factory.StartNew(OnSendModemCommand, command);
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(SendModemCommand) + " - OK");
                }
                return true;
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(SendModemCommand));
                if (errorString is null)
                {
                    errorString = new LocalizedText(e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Text variant of the modem command. After the length check it follows the same path as
        /// the enum variant and yields the same canned reply.
        /// </summary>
        public bool SendModemCommand2(string command, out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(SendModemCommand2) + ", Command={0}", command);
                }

                // An empty command text is refused with the parameter error.
                if (command.Length() == 0)
                {
                    errorString = LocalizedTextHelper.ErrorIncorrectParams;
                    throw new Exception(errorString.Text);
                }

                lock (_lock)
                {
                    if (!GetComplete(ref _connectComplete))
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }

                    SetComplete(ref _sendModemCommandComplete, false);
                    Task.Factory.StartNew(OnSendModemCommand, command);
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(SendModemCommand2) + " - OK");
                }
                return true;
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(SendModemCommand2));
                if (errorString is null)
                {
                    errorString = new LocalizedText(e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Emulates a meter command. Meter number 0 is refused, as is None or any undeclared
        /// MeterCommand value. After CommandTime seconds the callback receives the configured
        /// AnswerBytes whatever meter or command was given.
        /// </summary>
        public bool SendMeterCommand(byte meterNumber, MeterCommand command, out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(SendMeterCommand) + ", MeterNumber={0}, Command={1}", meterNumber, command.ValueToStr());
                }

                if (meterNumber == 0 || command == MeterCommand.None || !Enum.IsDefined(typeof(MeterCommand), command))
                {
                    errorString = LocalizedTextHelper.ErrorIncorrectParams;
                    throw new Exception(errorString.Text);
                }

                lock (_lock)
                {
                    if (!GetComplete(ref _connectComplete))
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }

                    SetComplete(ref _sendMeterCommandComplete, false);
                    // The meter number and command are not passed to the task, so the trace in
                    // OnSendMeterCommand logs a null state.
                    Task.Factory.StartNew(OnSendMeterCommand, null);
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(SendMeterCommand) + " - OK");
                }
                return true;
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(SendMeterCommand));
                if (errorString is null)
                {
                    errorString = new LocalizedText(e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Forwards only MeterNumber and Command, so CommandBytes are ignored. Parameters built
        /// from bytes carry Command None and are therefore refused here. This overload has no try
        /// block, so a null commandParams throws NullReferenceException to the caller rather than
        /// returning false.
        /// </summary>
        public bool SendMeterCommand(MeterCommandParams commandParams, out LocalizedText errorString)
        {
            return SendMeterCommand(commandParams.MeterNumber, commandParams.Command, out errorString);
        }

        /// <summary>
        /// Byte-payload variant of the meter command. It shares _sendMeterCommandComplete and
        /// OnSendMeterCommand with the enum overloads, so overlapping meter commands of either kind
        /// yield one callback between them.
        /// </summary>
        public bool SendMeterCommand2(byte meterNumber, byte[] command, out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(SendMeterCommand2) + ", MeterNumber={0}, Command={1}", meterNumber, command.ValueToStr());
                }

                // Meter number 0 or an empty payload is refused; the payload content is otherwise
                // only logged.
                if (meterNumber == 0 || command.Length() == 0)
                {
                    errorString = LocalizedTextHelper.ErrorIncorrectParams;
                    throw new Exception(errorString.Text);
                }

                lock (_lock)
                {
                    if (!GetComplete(ref _connectComplete))
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }

                    SetComplete(ref _sendMeterCommandComplete, false);
                    Task.Factory.StartNew(OnSendMeterCommand, null);
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(SendMeterCommand2) + " - OK");
                }
                return true;
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(SendMeterCommand2));
                if (errorString is null)
                {
                    errorString = new LocalizedText(e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Firmware writing is not emulated. The exception is thrown outside any try block, so the
        /// caller gets NotSupportedException instead of a false return with errorString set.
        /// </summary>
        public bool WriteFirmware(FirmwareDataParams dataParams, out LocalizedText errorString)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Background half of Connect. The outcome goes to OnConnected, with the current
        /// _configParams on success and null on failure. Exceptions, including those thrown by the
        /// callback, are logged and end the task.
        /// </summary>
        private void OnConnect(object state)
        {
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnConnect) + ", State={0}", state.ValueToStr());
                }

                // The stopwatch starts when the task runs, not when Connect returned, so the delay
                // is counted from task start.
                var sw = Stopwatch.StartNew();
                while (true)
                {
                    // Sleeping before the first check means even a zero delay reports only after
                    // about 100 ms; with ConnectTime 2 the report comes on the first check past
                    // 2000 ms, around the twentieth poll.
                    Thread.Sleep(100);

                    // A flag already set here means Dispose or a competing task finished this
                    // operation, so the task leaves quietly without a second callback.
                    if (GetComplete(ref _connectComplete))
                    {
                        break;
                    }

                    // The configured seconds are scaled to milliseconds to compare with the
                    // stopwatch.
                    if (sw.ElapsedMilliseconds < _configEmulator.ConnectTime * 1000)
                    {
                        continue;
                    }

                    // The flag is set before the callback, and set even when a failure is
                    // reported. Commands issued from inside the callback therefore pass the
                    // connected check, and a configured ErrorString still leaves the emulator
                    // "connected".
                    SetComplete(ref _connectComplete, true);
                    // A non-null ErrorString forces a failure report on every operation, so a test
                    // can exercise error handling; null means every operation succeeds.
                    if (!(_configEmulator.ErrorString is null))
                    {
                        _configEmulator.ConfigCallback.OnConnected(false, _configEmulator.ErrorString, null);
                    }
                    else
                    {
                        _configEmulator.ConfigCallback.OnConnected(true, null, _configParams);
                    }
                    break;
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnConnect) + " - OK");
                }
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(OnConnect));
            }
        }

        /// <summary>
        /// Same polling pattern as OnConnect but timed by CommandTime; the outcome goes to
        /// OnDisconnected with the configured error or success.
        /// </summary>
        private void OnDisconnect(object state)
        {
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnDisconnect) + ", State={0}", state.ValueToStr());
                }

                var sw = Stopwatch.StartNew();
                while (true)
                {
                    Thread.Sleep(100);

                    if (GetComplete(ref _disconnectComplete))
                    {
                        break;
                    }

                    if (sw.ElapsedMilliseconds < _configEmulator.CommandTime * 1000)
                    {
                        continue;
                    }

                    SetComplete(ref _disconnectComplete, true);
                    if (!(_configEmulator.ErrorString is null))
                    {
                        _configEmulator.ConfigCallback.OnDisconnected(false, _configEmulator.ErrorString);
                    }
                    else
                    {
                        _configEmulator.ConfigCallback.OnDisconnected(true, null);
                    }
                    break;
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnDisconnect) + " - OK");
                }
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(OnDisconnect));
            }
        }

        /// <summary>
        /// Same polling pattern, timed by CommandTime and reported through OnRebooted; it never
        /// sets the connected flag back.
        /// </summary>
        private void OnReboot(object state)
        {
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnReboot) + ", State={0}", state.ValueToStr());
                }

                var sw = Stopwatch.StartNew();
                while (true)
                {
                    Thread.Sleep(100);

                    if (GetComplete(ref _rebootComplete))
                    {
                        break;
                    }

                    if (sw.ElapsedMilliseconds < _configEmulator.CommandTime * 1000)
                    {
                        continue;
                    }

                    SetComplete(ref _rebootComplete, true);
                    if (!(_configEmulator.ErrorString is null))
                    {
                        _configEmulator.ConfigCallback.OnRebooted(false, _configEmulator.ErrorString);
                    }
                    else
                    {
                        _configEmulator.ConfigCallback.OnRebooted(true, null);
                    }
                    break;
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnReboot) + " - OK");
                }
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(OnReboot));
            }
        }

        /// <summary>
        /// Same polling pattern, timed by CommandTime; the configuration is read when the delay
        /// ends, so a WriteConfig that lands during the wait is what gets reported.
        /// </summary>
        private void OnReadConfig(object state)
        {
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnReadConfig) + ", State={0}", state.ValueToStr());
                }

                var sw = Stopwatch.StartNew();
                while (true)
                {
                    Thread.Sleep(100);

                    if (GetComplete(ref _readConfigComplete))
                    {
                        break;
                    }

                    if (sw.ElapsedMilliseconds < _configEmulator.CommandTime * 1000)
                    {
                        continue;
                    }

                    SetComplete(ref _readConfigComplete, true);
                    if (!(_configEmulator.ErrorString is null))
                    {
                        _configEmulator.ConfigCallback.OnReadConfig(false, _configEmulator.ErrorString, null);
                    }
                    else
                    {
                        // Passes the stored array itself, so the callback and the emulator share
                        // one instance.
                        _configEmulator.ConfigCallback.OnReadConfig(true, null, _configParams);
                    }
                    break;
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnReadConfig) + " - OK");
                }
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(OnReadConfig));
            }
        }

        /// <summary>
        /// Same polling pattern, timed by CommandTime. It only reports the outcome, because the
        /// parameters were already stored by WriteConfig.
        /// </summary>
        private void OnWriteConfig(object state)
        {
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnWriteConfig) + ", State={0}", state.ValueToStr());
                }

                var sw = Stopwatch.StartNew();
                while (true)
                {
                    Thread.Sleep(100);

                    if (GetComplete(ref _writeConfigComplete))
                    {
                        break;
                    }

                    if (sw.ElapsedMilliseconds < _configEmulator.CommandTime * 1000)
                    {
                        continue;
                    }

                    SetComplete(ref _writeConfigComplete, true);
                    if (!(_configEmulator.ErrorString is null))
                    {
                        _configEmulator.ConfigCallback.OnWriteConfig(false, _configEmulator.ErrorString);
                    }
                    else
                    {
                        _configEmulator.ConfigCallback.OnWriteConfig(true, null);
                    }
                    break;
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnWriteConfig) + " - OK");
                }
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(OnWriteConfig));
            }
        }

        /// <summary>
        /// Serves both modem command overloads; the state (enum or string) is only written to the
        /// trace log.
        /// </summary>
        private void OnSendModemCommand(object state)
        {
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnSendModemCommand) + ", State={0}", state.ValueToStr());
                }

                var sw = Stopwatch.StartNew();
                while (true)
                {
                    Thread.Sleep(100);

                    if (GetComplete(ref _sendModemCommandComplete))
                    {
                        break;
                    }

                    if (sw.ElapsedMilliseconds < _configEmulator.CommandTime * 1000)
                    {
                        continue;
                    }

                    SetComplete(ref _sendModemCommandComplete, true);
                    if (!(_configEmulator.ErrorString is null))
                    {
                        _configEmulator.ConfigCallback.OnSendModemCommand(false, _configEmulator.ErrorString, null, null);
                    }
                    else
                    {
                        // The reply is the configured ResultString and AnswerString, identical for
                        // every modem command.
                        _configEmulator.ConfigCallback.OnSendModemCommand(true, null, _configEmulator.ResultString, _configEmulator.AnswerString);
                    }
                    break;
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnSendModemCommand) + " - OK");
                }
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(OnSendModemCommand));
            }
        }

        /// <summary>
        /// Serves all meter command overloads. On failure only the success flag and the error text
        /// are filled; the other arguments are null.
        /// </summary>
        private void OnSendMeterCommand(object state)
        {
            try
            {
                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnSendMeterCommand) + ", State={0}", state.ValueToStr());
                }

                var sw = Stopwatch.StartNew();
                while (true)
                {
                    Thread.Sleep(100);

                    if (GetComplete(ref _sendMeterCommandComplete))
                    {
                        break;
                    }

                    if (sw.ElapsedMilliseconds < _configEmulator.CommandTime * 1000)
                    {
                        continue;
                    }

                    SetComplete(ref _sendMeterCommandComplete, true);
                    if (!(_configEmulator.ErrorString is null))
                    {
                        _configEmulator.ConfigCallback.OnSendMeterCommand(false, null, null, _configEmulator.ErrorString, null, null, null);
                    }
                    else
                    {
                        // On success it reports the current local time, a fixed text value, the
                        // configured ResultString and AnswerBytes, and nulls for the remaining
                        // arguments.
                        _configEmulator.ConfigCallback.OnSendMeterCommand(true, DateTime.Now, "123", null, _configEmulator.ResultString, _configEmulator.AnswerBytes, null);
                    }
                    break;
                }

                if (_log.IsTrace())
                {
                    _log.Log(nameof(LpWanConfigEmulator) + "." + nameof(OnSendMeterCommand) + " - OK");
                }
            }
            catch (Exception e)
            {
                _log.LogException(e, nameof(LpWanConfigEmulator) + "." + nameof(OnSendMeterCommand));
            }
        }

        /// <summary>
        /// Atomic read of a completion flag. Comparing with 0 and writing 0 on a match leaves the
        /// value unchanged in every case, while returning it with a full memory fence.
        /// </summary>
        private bool GetComplete(ref int complete)
        {
            return Interlocked.CompareExchange(ref complete, 0, 0) != 0;
        }

        /// <summary>
        /// Atomically stores 1 for true and 0 for false, so a polling task on another thread sees
        /// the change at its next check.
        /// </summary>
        private void SetComplete(ref int complete, bool value)
        {
            Interlocked.Exchange(ref complete, value ? 1 : 0);
        }
    }
}
