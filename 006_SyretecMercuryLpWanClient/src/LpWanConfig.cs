/*
 * Runs a configuration session with a device over a channel. Each public request checks its
 * arguments and, except Connect, the connection state under _lock. It then queues a private On…
 * worker with Task.Factory.StartNew and returns at once; the worker reports through
 * ConfigCallback. Workers build commands with ProtocolClient and exchange them through
 * SendCommand, which under _lockChannel numbers, splits and writes each command, then reads
 * packages until one decodes to the awaited command number or the timeout ends. ReceiveCommand,
 * the channel's receive hook, reads _waitCommandNumber and _forceDecode as SendCommand sets them.
 * A System.Timers timer polls meter state and reports a lost connection; Dispose sets
 * ProcessComplete to end waiting loops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using Syretec.Channels;
using Syretec.Languages;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types;
using Syretec.Types.Log;

namespace Syretec.Mercury.LpWan.Client
{
    public partial class LpWanConfig : IClientConfig, IDisposable
    {

        //
        // Members
        //
        private readonly LpWanConfigParams _configParams;                               // Config params
        private readonly ILog _log;                                                     // Log writer
        private bool _connectComplete;                                                  // Connect complete
        private bool _processComplete;                                                  // Process complete
        /// <summary>
        /// Guards _connectComplete, _processComplete and the _keepAlive stopwatch, and serialises
        /// the checks in the public request methods. It is taken again inside ConnectComplete and
        /// ProcessComplete while already held; that is fine because C# locks are re-entrant on the
        /// same thread.
        /// </summary>
        private readonly object _lock = new object();                                   // Lock
        /// <summary>
        /// Held for the whole of the main SendCommand, so only one command exchange uses the
        /// channel at a time. Keep-alive polls and queued requests therefore wait for each other
        /// rather than mixing their packages.
        /// </summary>
        private readonly object _lockChannel = new object();                            // Lock channel
        private readonly ProtocolClient _protocol = new ProtocolClient();               // Protocol
        /// <summary>
        /// Increments before every command written. It is a byte, so in the default unchecked
        /// context it wraps from 255 to 0. Starting from 127, the first command sent carries number
        /// 128.
        /// </summary>
        private byte _commandNumber;                                                    // Command number
        /// <summary>
        /// Command number the receive hook is told to wait for. It is set to -1 at the start of
        /// every exchange and keeps that value when nothing is written. It is an int so that -1 can
        /// sit outside the byte range of real numbers.
        /// </summary>
        private int _waitCommandNumber;                                                 // Wait Command number
        /// <summary>
        /// Set by SendCommand when data is already waiting in the channel, or when a read leaves
        /// the channel's receive size unchanged. ReceiveCommand passes it to ReceivePackage.
        /// </summary>
        private bool _forceDecode;                                                      // Force decode
        /// <summary>
        /// Milliseconds each ReadCommand call may block. The receive loop re-checks its overall
        /// timeout and ProcessComplete after every read, so this bounds how late a stop request is
        /// noticed.
        /// </summary>
        private const int ReadTimeout = 100;                                            // Read timeout
        /// <summary>
        /// Serves both as the 1000 ms receive window of each optical probe in OnConnect and as the
        /// seconds-to-milliseconds factor. For example, AnswerTimeout 5 gives 5 × 1000 = 5000 ms,
        /// and KeepAliveInterval 30 gives a 30000 ms keep-alive period.
        /// </summary>
        private const int ConnectTimeout = 1000;                                        // Connect timeout
        private const char NewLine = '\n';                                              // New line
        /// <summary>
        /// Restarted at the start of each receive window in SendCommand. Its elapsed time is
        /// compared with the timeout passed in, so the window counts from after the packages are
        /// written.
        /// </summary>
        private readonly Stopwatch _receiveTimer = new Stopwatch();                     // Receive timer
        /// <summary>
        /// Collects the decoded packages of one answer so that DecodeCommand can assemble a command
        /// split over several packages. It is cleared at the start of every receive window.
        /// </summary>
        private readonly List<PackageParams> _packages = new List<PackageParams>();     // Packages
        /// <summary>
        /// Measures time since the last command was written or the last keep-alive poll. It is not
        /// started until the first keep-alive tick, and after that SendCommand restarts it on every
        /// write.
        /// </summary>
        private readonly Stopwatch _keepAlive = new Stopwatch();                        // Keep alive
        /// <summary>
        /// Fires every 500 ms when enabled. Each tick only checks whether KeepAlivePeriod has
        /// passed, so the real poll interval is KeepAliveInterval seconds, rounded up to the next
        /// tick.
        /// </summary>
        private readonly Timer _keepAliveTimer;                                         // Keep alive timer


        //
        // Constructor
        //
        public LpWanConfig(LpWanConfigParams configParams)
        {
            _configParams = configParams;
            // Hooks the channel's receive callback to ReceiveCommand, so packet framing on the
            // channel depends on state this object sets during SendCommand.
            _configParams.Channel.OnCommandReceive = ReceiveCommand;
            _log = configParams.Log;
            // The timer is always created so that Dispose can dispose it. The handler is attached
            // and the timer enabled only for a positive KeepAliveInterval; with 0 or less, no
            // keep-alive poll ever runs.
            _keepAliveTimer = new Timer(500.0);
            if (configParams.KeepAliveInterval > 0)
            {
                _keepAliveTimer.Elapsed += OnKeepAliveTimer;
                _keepAliveTimer.AutoReset = true;
                _keepAliveTimer.Enabled = true;
            }
            // Every exchange increments this before use, so the first command on the wire carries
            // number 128.
            _commandNumber = 127;
        }


        //
        // Dispose
        //
        public void Dispose()
        {
            try
            {
                // Stops the receive loop in SendCommand and the retry loop in OnConnect, both of
                // which read _processComplete. It also makes later keep-alive ticks return early.
                ProcessComplete = true;
                // Waits 200 ms, longer than one 100 ms ReadCommand call, so a worker blocked in a
                // read can notice ProcessComplete before the channel is closed underneath it.
                Thread.Sleep(200);
                // Closes the channel only when it is open, because SendCommand opens it lazily and
                // a session that never sent a command never opened it.
                if (_configParams.Channel.IsOpen)
                    _configParams.Channel.Close();
                // Disposed last, after ProcessComplete is set, so a tick already in flight returns
                // at its first check instead of sending on a closed channel.
                _keepAliveTimer.Dispose();
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.Dispose");
            }
        }


        //
        // Connect
        //
        // Parameters:
        //      timeout             - timeout, sec
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnConnected
        //
        public bool Connect(ushort timeout, out LocalizedText errorString)
        {
            // The out parameter must be assigned on every path. Null means no error, and the catch
            // block fills it from the exception when nothing more specific was set.
            errorString = null;
            try
            {
                // The version string is a literal in the log call and is only written to the trace
                // log.
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.Connect, Timeout={0}, Version={1}", timeout, "1.0.21");
                if (timeout == 0)                                                                       // Проверяем параметры
                {
                    errorString = LocalizedTextHelper.ErrorIncorrectParams;
                    throw new Exception(errorString.Text);
                }
                // Clearing the flag and queuing the task under _lock means no other request can
                // slip in between and see a stale connected state. Connect does not check whether
                // a session is already connected, so a second call starts another OnConnect.
                lock (_lock)                                                                            // Блокируем для потоко-независимости
                {
                    _connectComplete = false;
                    // The ushort timeout is boxed as the task state and unboxed as ushort in
                    // OnConnect. Any other type passed here would make that cast throw.
                    Task.Factory.StartNew(OnConnect, timeout);                                          // Запускаем соединение в другом потоке
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.Connect - OK");
                // True only means the connect attempt was queued. The outcome always arrives later
                // through ConfigCallback.OnConnected, even when the attempt fails or times out.
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.Connect");
                // Keeps the localized error set just before the throw, such as
                // ErrorIncorrectParams for a zero timeout. Only unexpected exceptions fall back to
                // a text built from ex.Message.
                errorString ??= new LocalizedText(ex.Message);
                return false;
            }
        }


        //
        // Disconnect
        //
        // Parameters:
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnDisconnected
        //
        public bool Disconnect(out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.Disconnect");
                lock (_lock)                                                                            // Блокируем для потоко-независимости
                {
                    // Goes through the ConnectComplete property. In SCEF mode this check always
                    // passes, even when Connect was never called.
                    if (!ConnectComplete)                                                               // Прибор не подключен
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }
                    // The flag is cleared before the disconnect task runs, so every later request
                    // is refused with ErrorConcentratorNotConnected, whatever the device answers.
                    _connectComplete = false;
                    // OnDisconnect sends the same reboot command that OnReboot sends and reports
                    // through OnDisconnected.
                    Task.Factory.StartNew(OnDisconnect, null);                                          // Запускаем отключение в другом потоке
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.Disconnect - OK");
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.Disconnect");
                errorString ??= new LocalizedText(ex.Message);
                return false;
            }
        }


        //
        // Reboot
        //
        // Parameters:
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnRebooted
        //
        public bool Reboot(out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.Reboot");
                lock (_lock)                                                                            // Блокируем для потоко-независимости
                {
                    if (!ConnectComplete)                                                               // Прибор не подключен
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }
                    // As with Disconnect, the session counts as disconnected as soon as the reboot
                    // is queued. A new Connect is needed before other requests are accepted.
                    _connectComplete = false;
                    Task.Factory.StartNew(OnReboot, null);                                              // Запускаем перезагрузку в другом потоке
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.Reboot - OK");
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.Reboot");
                errorString ??= new LocalizedText(ex.Message);
                return false;
            }
        }


        //
        // ReadConfig
        //
        // Parameters:
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnReadConfig
        //
        public bool ReadConfig(out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.ReadConfig");
                lock (_lock)                                                                            // Блокируем для потоко-независимости
                {
                    if (!ConnectComplete)                                                               // Прибор не подключен
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }
                    // Unlike Disconnect and Reboot, reading the configuration leaves the
                    // connection flag set.
                    Task.Factory.StartNew(OnReadConfig, null);                                          // Запускаем чтение конфигурации в другом потоке
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.ReadConfig - OK");
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.ReadConfig");
                errorString ??= new LocalizedText(ex.Message);
                return false;
            }
        }


        //
        // WriteConfig
        //
        // Parameters:
        //      clearConfig         - clear configuration
        //      configParams        - configuration parameters
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnWriteConfig
        //
        public bool WriteConfig(bool clearConfig, ConfigParams[] configParams, out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.WriteConfig, ClearConfig={0}, ConfigParams={1}", clearConfig, Utils.ValueToStr(configParams));
                lock (_lock)                                                                            // Блокируем для потоко-независимости
                {
                    if (!ConnectComplete)                                                               // Прибор не подключен
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }
                    // The flag and the array are bundled into one object because the task state is
                    // a single object. The array is passed on without being checked or copied.
                    var configParams1 = new WriteConfigParams
                    {
                        ClearConfig = clearConfig,
                        ConfigParams = configParams
                    };
                    Task.Factory.StartNew(OnWriteConfig, configParams1);
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.WriteConfig - OK");
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.WriteConfig");
                errorString ??= new LocalizedText(ex.Message);
                return false;
            }
        }


        //
        // SendModemCommand
        //
        // Parameters:
        //      command             - command
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnSendModemCommand
        //
        public bool SendModemCommand(ModemCommand command, out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.SendModemCommand, Command={0}", Utils.ValueToStr(command));
                // Rejects None and any integer cast to ModemCommand that is not a declared member.
                // Either would reach the default branch of OnSendModemCommand with no command
                // string.
                if (command == ModemCommand.None || !Enum.IsDefined(typeof(ModemCommand), command))     // Проверяем параметры
                {
                    errorString = LocalizedTextHelper.ErrorIncorrectParams;
                    throw new Exception(errorString.Text);
                }
                lock (_lock)                                                                            // Блокируем для потоко-независимости
                {
                    if (!ConnectComplete)                                                               // Прибор не подключен
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }
                    // CommandString stays null here, so OnSendModemCommand builds the AT text from
                    // the enum value. SendModemCommand2 fills the opposite field.
                    var modemCommandParams = new ModemCommandParams
                    {
                        Command = command,
                        CommandString = null
                    };
                    Task.Factory.StartNew(OnSendModemCommand, modemCommandParams);
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.SendModemCommand - OK");
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.SendModemCommand");
                errorString ??= new LocalizedText(ex.Message);
                return false;
            }
        }


        //
        // SendModemCommand2
        //
        // Parameters:
        //      command             - command
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnSendModemCommand
        //
        public bool SendModemCommand2(string command, out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.SendModemCommand2, Command={0}", command);
                // Rejects an empty string. The text itself is not checked and is sent to the modem
                // as given, with a newline added.
                if (Utils.Length(command) == 0)                                                         // Проверяем параметры
                {
                    errorString = LocalizedTextHelper.ErrorIncorrectParams;
                    throw new Exception(errorString.Text);
                }
                lock (_lock)                                                                            // Блокируем для потоко-независимости
                {
                    if (!ConnectComplete)                                                               // Прибор не подключен
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }
                    // Command None sends OnSendModemCommand to its default branch, which uses
                    // CommandString.
                    var modemCommandParams = new ModemCommandParams
                    {
                        Command = ModemCommand.None,
                        CommandString = command
                    };
                    Task.Factory.StartNew(OnSendModemCommand, modemCommandParams);
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.SendModemCommand2 - OK");
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.SendModemCommand2");
                errorString ??= new LocalizedText(ex.Message);
                return false;
            }
        }


        //
        // SendMeterCommand
        //
        // Parameters:
        //      commandParams       - command params
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnSendMeterCommand
        //
        public bool SendMeterCommand(MeterCommandParams commandParams, out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.SendMeterCommand, MeterNumber={0}, Command={1}", commandParams.MeterNumber, Utils.ValueToStr(commandParams.Command));
                // Meter number 0 is refused here. The argument is dereferenced before the try
                // block can validate it, so a null commandParams ends in the catch block and the
                // method returns false with the exception text.
                if (commandParams.MeterNumber == 0 || commandParams.Command == MeterCommand.None || !Enum.IsDefined(typeof(MeterCommand), commandParams.Command))     // Проверяем параметры
                {
                    errorString = LocalizedTextHelper.ErrorIncorrectParams;
                    throw new Exception(errorString.Text);
                }
                lock (_lock)                                                                            // Блокируем для потоко-независимости
                {
                    if (!ConnectComplete)                                                               // Прибор не подключен
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }
                    // The params object is queued as given, so changes a caller makes to it after
                    // this call can still be seen by the worker.
                    Task.Factory.StartNew(OnSendMeterCommand, commandParams);
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.SendMeterCommand - OK");
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.SendMeterCommand");
                errorString ??= new LocalizedText(ex.Message);
                return false;
            }
        }


        //
        // SendMeterCommand
        //
        // Parameters:
        //      meterNumber         - meter number
        //      command             - command
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnSendMeterCommand
        //
        public bool SendMeterCommand(byte meterNumber, MeterCommand command, out LocalizedText errorString)
        {
            // Forwards with a null write password, so both short overloads end in the
            // MeterCommandParams overload.
            return SendMeterCommand(meterNumber, command, null, out errorString);
        }


        //
        // SendMeterCommand
        //
        // Parameters:
        //      meterNumber         - meter number
        //      command             - command
        //      writePassword       - write password
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnSendMeterCommand
        //
        public bool SendMeterCommand(byte meterNumber, MeterCommand command, string writePassword, out LocalizedText errorString)
        {
            // writePassword is not passed on; only the meter number and command reach
            // MeterCommandParams.
            return SendMeterCommand(new MeterCommandParams(meterNumber, command), out errorString);
        }


        //
        // SendMeterCommand2
        //
        // Parameters:
        //      meterNumber         - meter number
        //      command             - command bytes
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnSendMeterCommand
        //
        public bool SendMeterCommand2(byte meterNumber, byte[] command, out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.SendMeterCommand2, MeterNumber={0}, Command={1}", meterNumber, Utils.ValueToStr(command));
                // Meter number 0 and an empty byte array are both refused before the connection
                // check, so they fail with ErrorIncorrectParams even when not connected.
                if (meterNumber == 0 || Utils.Length(command) == 0)                                     // Проверяем параметры
                {
                    errorString = LocalizedTextHelper.ErrorIncorrectParams;
                    throw new Exception(errorString.Text);
                }
                lock (_lock)                                                                            // Блокируем для потоко-независимости
                {
                    if (!ConnectComplete)                                                               // Прибор не подключен
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }
                    // These raw bytes go to OnSendMeterCommand2, which sends them unchanged in a
                    // single transparent block to the meter.
                    var commandParams = new MeterCommandParams(meterNumber, command);
                    Task.Factory.StartNew(OnSendMeterCommand2, commandParams);
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.SendMeterCommand2 - OK");
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.SendMeterCommand2");
                errorString ??= new LocalizedText(ex.Message);
                return false;
            }
        }


        //
        // WriteFirmware
        //
        // Parameters:
        //      dataParams          - firmware file and burn params
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnWriteFirmware
        //
        public bool WriteFirmware(FirmwareDataParams dataParams, out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.WriteFirmware, DataParams=({0})", Utils.ValueToStr(dataParams));
                lock (_lock)                                                                            // Блокируем для потоко-независимости
                {
                    if (!ConnectComplete)                                                               // Прибор не подключен
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }
                    // No argument checks are made here; the firmware params are checked only by
                    // what CommandWriteFirmware does with them in the worker.
                    Task.Factory.StartNew(OnWriteFirmware, dataParams);
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.WriteFirmware - OK");
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.WriteFirmware");
                errorString ??= new LocalizedText(ex.Message);
                return false;
            }
        }


        //
        // SetTcpConnect
        //
        // Parameters:
        //      connectParams       - connect params
        //      errorString         - error string
        // Return:
        //      true                - Ok
        //      false               - fail
        // Remarks:
        //      This method sends indication in a non-blocking way.
        //      Rezult call OnSetTcpConnect
        //
        public bool SetTcpConnect(ConnectParams connectParams, out LocalizedText errorString)
        {
            errorString = null;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.SetTcpConnect, ConnectParams=({0})", Utils.ValueToStr(connectParams));
                lock (_lock)                                                                            // Блокируем для потоко-независимости
                {
                    if (!ConnectComplete)                                                               // Прибор не подключен
                    {
                        errorString = LocalizedTextHelper.ErrorConcentratorNotConnected;
                        throw new Exception(errorString.Text);
                    }
                    // The worker sends these params and reports back the params the device
                    // returns, not the ones passed here.
                    Task.Factory.StartNew(OnSetTcpConnect, connectParams);
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.SetTcpConnect - OK");
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.SetTcpConnect");
                errorString ??= new LocalizedText(ex.Message);
                return false;
            }
        }


        //
        // ReadConfiguration
        //
        // Parameters:
        //      force               - force return true in case decode error
        //      errorString         - error string
        //      configParams        - configuration parameters
        // Return:
        //      true                - Ok
        //      false               - fail
        //
        private bool ReadConfiguration(bool force, out LocalizedText errorString, out ConfigParams[] configParams)
        {
            errorString = null;
            configParams = null;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.ReadConfiguration");
                // Run synchronously on the calling worker thread. It is called from OnConnect and
                // OnReadConfig, each already running as a queued task.
                var cmd = _protocol.CommandAllConfiguration();                                          // Создаем команду
                SendCommand(cmd, out var answer);
                if (Utils.Length(answer) == 0)                                                          // Ответ не был получен
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.ReadConfiguration - Fail, Answer timeout");
                    errorString = LocalizedTextHelper.ErrorAnswerTimeout;
                    return false;
                }
                // When force is true, as in OnConnect, a decode failure still returns true.
                // configParams is then null and errorString holds ErrorAnswerDecode, so
                // OnConnected reports success with that error and no configuration.
                if (!_protocol.DecodeConfiguration(answer, out var commandHeader, out configParams))    // Пытаемся декодировать ответ
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.ReadConfiguration - Fail, Decode error");
                    errorString = LocalizedTextHelper.ErrorAnswerDecode;
                    configParams = null;
                    return force;
                }
                // Checked only after a successful decode. On this path configParams may already
                // hold decoded values, but the method returns false.
                if (commandHeader.ErrorCode != ErrorCode.NoError)                                          // В ответе присутствует ошибка
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.ReadConfiguration - Fail, Answer error");
                    errorString = LocalizedTextHelper.ErrorAnswerError;
                    return false;
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.ReadConfiguration - OK, ConfigParams={0}", Utils.ValueToStr(configParams));
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.ReadConfiguration");
                errorString ??= new LocalizedText(ex.Message);
                return false;
            }
        }


        //
        // OnConnect
        //
        // Parameters:
        //      state               - state (timeout)
        //
        private void OnConnect(object state)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnConnect, State={0}", state);
                // The boxed ushort from Connect, in seconds. For example, 10 makes the loop give
                // up after 10 × 1000 = 10000 ms.
                var timeout = (ushort)state;                                                                                                    // Таймаут соединения
                var stopWatch = Stopwatch.StartNew();                                                                                           // Таймер ожидания
                for (; ; )                                                                                                                      // В течение таймаута
                {
                    byte[] cmd = null;
                    byte[] answer = null;
                    // Only the optical port mode probes with a meter state read. In every other
                    // mode cmd stays null, the branch below runs at once, and the loop ends after
                    // one pass.
                    if (_configParams.Mode == LpWanConfigMode.OpticalPort)
                    {
                        if (_log.IsTrace(TraceLevel.Verbose))
                            _log.Log("LpWanConfig.OnConnect - OpticalPort try...");
                        cmd = _protocol.CommandReadMeterState();
                        // Each probe waits up to 1000 ms per send attempt rather than
                        // AnswerTimeout, so the loop re-checks the overall timeout and
                        // ProcessComplete often.
                        SendCommand(cmd, ConnectTimeout, null, out _, out answer);                                                              // Отправляем команду
                    }
                    // Any non-empty reply to the probe is enough; the probe answer is not decoded.
                    // The configuration read that follows is the real check.
                    if (cmd == null || Utils.Length(answer) > 0)                                                                                // Наличие ответа говорит о своем типе прибора
                    {
                        if (!ReadConfiguration(true, out var errorString, out var configParams))                                                // Читаем конфигурацию
                        {
                            _configParams.ConfigCallback.OnConnected(false, errorString, null);                                                 // Конфигурация не прочитана
                            break;
                        }
                        // The flag is set only after a configuration read that returned true. With
                        // force set, that includes an answer that did not decode.
                        _connectComplete = true;
                        _configParams.ConfigCallback.OnConnected(true, errorString, configParams);
                        break;
                    }
                    // Checked only after a failed optical probe, so Dispose can cut a long connect
                    // timeout short.
                    if (_processComplete)                                                                                                       // Обработчик завершил работу
                        break;
                    // An int comparison: timeout is ushort, so the largest value, 65535 × 1000,
                    // still fits in int. The loop then sends another probe without a pause,
                    // because each probe already blocks for its receive window.
                    if (stopWatch.ElapsedMilliseconds < timeout * ConnectTimeout)                                                               // Таймаут не вышел
                        continue;
                    _configParams.ConfigCallback.OnConnected(false, LocalizedTextHelper.ErrorConcentratorTimeout, null);                        // Таймаут соединения вышел
                    break;
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnConnect - OK");
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.OnConnect");
                // Exceptions are turned into a failed OnConnected, so the caller of Connect always
                // receives a result callback.
                _configParams.ConfigCallback.OnConnected(false, new LocalizedText(ex.Message), null);
            }
        }


        //
        // OnDisconnect
        //
        // Parameters:
        //      state               - state (null)
        //
        private void OnDisconnect(object state)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnDisconnect, State={0}", Utils.ValueToStr(state));
                // PasswordWrite from the session params authorises the reboot command. The answer
                // is decoded with DecodeReboot, the same as in OnReboot.
                var cmd = _protocol.CommandReboot(_configParams.PasswordWrite);                 // Создаем команду
                SendCommand(cmd, out var answer);
                if (Utils.Length(answer) == 0)                                                  // Ответ не был получен
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnDisconnect - Fail, Answer timeout");
                    _configParams.ConfigCallback.OnDisconnected(false, LocalizedTextHelper.ErrorAnswerTimeout);
                    return;
                }
                if (!_protocol.DecodeReboot(answer, out var commandHeader))                     // Пытаемся декодировать ответ
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnDisconnect - Fail, Decode error");
                    _configParams.ConfigCallback.OnDisconnected(false, LocalizedTextHelper.ErrorAnswerDecode);
                    return;
                }
                if (commandHeader.ErrorCode != ErrorCode.NoError)                                  // В ответе присутствует ошибка
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnDisconnect - Fail, Answer error");
                    _configParams.ConfigCallback.OnDisconnected(false, LocalizedTextHelper.ErrorAnswerError);
                    return;
                }
                // Success is reported only after the device answered without an error code. The
                // connection flag was already cleared in Disconnect, whatever the outcome here.
                _configParams.ConfigCallback.OnDisconnected(true, null);
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnDisconnect - OK");
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.OnDisconnect");
                _configParams.ConfigCallback.OnDisconnected(false, new LocalizedText(ex.Message));
            }
        }


        //
        // OnReboot
        //
        // Parameters:
        //      state               - state (null)
        //
        private void OnReboot(object state)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnReboot, State={0}", Utils.ValueToStr(state));
                // Same exchange as OnDisconnect; only the callback differs.
                var cmd = _protocol.CommandReboot(_configParams.PasswordWrite);                 // Создаем команду
                SendCommand(cmd, out var answer);
                if (Utils.Length(answer) == 0)                                                  // Ответ не был получен
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnReboot - Fail, Answer timeout");
                    _configParams.ConfigCallback.OnRebooted(false, LocalizedTextHelper.ErrorAnswerTimeout);
                    return;
                }
                if (!_protocol.DecodeReboot(answer, out var commandHeader))                     // Пытаемся декодировать ответ
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnReboot - Fail, Decode error");
                    _configParams.ConfigCallback.OnRebooted(false, LocalizedTextHelper.ErrorAnswerDecode);
                    return;
                }
                if (commandHeader.ErrorCode != ErrorCode.NoError)                                  // В ответе присутствует ошибка
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnReboot - Fail, Answer error");
                    _configParams.ConfigCallback.OnRebooted(false, LocalizedTextHelper.ErrorAnswerError);
                    return;
                }
                _configParams.ConfigCallback.OnRebooted(true, null);
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnReboot - OK");
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.OnReboot");
                _configParams.ConfigCallback.OnRebooted(false, new LocalizedText(ex.Message));
            }
        }


        //
        // OnReadConfig
        //
        // Parameters:
        //      state               - state (null)
        //
        private void OnReadConfig(object state)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnReadConfig, State={0}", Utils.ValueToStr(state));
                // Called with force false, so an answer that does not decode is reported as a
                // failure with ErrorAnswerDecode, unlike during connect.
                if (!ReadConfiguration(false, out var errorString, out var configParams))       // Не получили конфигурацию
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnReadConfig - Fail, ReadConfiguration - Fail");
                    _configParams.ConfigCallback.OnReadConfig(false, errorString, null);
                    return;
                }
                _configParams.ConfigCallback.OnReadConfig(true, null, configParams);
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnReadConfig - OK");
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.OnReadConfig");
                _configParams.ConfigCallback.OnReadConfig(false, new LocalizedText(ex.Message), null);
            }
        }


        //
        // OnWriteConfig
        //
        // Parameters:
        //      state               - state (write config params)
        //
        private void OnWriteConfig(object state)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnWriteConfig, State={0}", Utils.ValueToStr(state));
                // The cast matches the WriteConfigParams object queued by WriteConfig.
                var writeConfiParams = (WriteConfigParams)state;
                var cmd = _protocol.CommandWriteConfiguration(_configParams.PasswordWrite, writeConfiParams.ConfigParams);      // Создаем команду
                string meterNumber = null;                                                              // Если Clear, то просто ждем таймаута
                if (!writeConfiParams.ClearConfig)                                                      // Иначе ответ от прибора
                {
                    // A non-null meter number makes SendCommand send the command with
                    // MeterType.MeterNumber and serial "0". With ClearConfig set it stays null,
                    // and the command goes out with MeterType.None and no serial.
                    meterNumber = "0";
                }
                // Uses AnswerTimeout seconds as the receive window, in either case.
                SendCommand(cmd, meterNumber, out var answer);
                if (Utils.Length(answer) == 0)                                                          // Ответ не был получен
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnWriteConfig - Fail, Answer timeout");
                    _configParams.ConfigCallback.OnWriteConfig(false, LocalizedTextHelper.ErrorAnswerTimeout);
                    return;
                }
                if (!_protocol.DecodeWriteConfiguration(answer, out var commandHeader, out _))          // Пытаемся декодировать ответ
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnWriteConfig - Fail, Decode error");
                    _configParams.ConfigCallback.OnWriteConfig(false, LocalizedTextHelper.ErrorAnswerDecode);
                    return;
                }
                if (commandHeader.ErrorCode != ErrorCode.NoError)                                          // В ответе присутствует ошибка
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnWriteConfig - Fail, Answer error");
                    _configParams.ConfigCallback.OnWriteConfig(false, LocalizedTextHelper.ErrorAnswerError);
                    return;
                }
                _configParams.ConfigCallback.OnWriteConfig(true, null);
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnWriteConfig - OK");
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.OnWriteConfig");
                _configParams.ConfigCallback.OnWriteConfig(false, new LocalizedText(ex.Message));
            }
        }


        //
        // OnSendModemCommand
        //
        // Parameters:
        //      state               - state (command)
        //
        private void OnSendModemCommand(object state)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnSendModemCommand, State={0}", Utils.ValueToStr(state));
                var modemCommandParams = (ModemCommandParams)state;
                // One transparent block whose device-side timeout is AnswerTimeout seconds. That
                // is the same number of seconds SendCommand then waits for the answer on the
                // channel.
                TransparentCommand[] transparentCommands =
                {
                    new TransparentCommand {
                        Command = null,
                        Timeout = new Period { Type=PeriodType.Seconds, Value=_configParams.AnswerTimeout }
                    }
                };
                // Known commands map to fixed AT strings, each ending in '\n'. For example,
                // SignalQuality sends the ASCII bytes of "AT+CSQ\n".
                switch (modemCommandParams.Command)
                {
                    case ModemCommand.Status:
                        transparentCommands[0].Command = Encoding.ASCII.GetBytes("AT" + NewLine);
                        break;
                    case ModemCommand.SignalQuality:
                        transparentCommands[0].Command = Encoding.ASCII.GetBytes("AT+CSQ" + NewLine);
                        break;
                    case ModemCommand.RegistrationStatus:
                        transparentCommands[0].Command = Encoding.ASCII.GetBytes("AT+CEREG?" + NewLine);
                        break;
                    // Used for SendModemCommand2 text. If the string is empty, Command stays null
                    // and the block is built with no data.
                    default:
                        if (Utils.Length(modemCommandParams.CommandString) > 0)
                            transparentCommands[0].Command = Encoding.ASCII.GetBytes(modemCommandParams.CommandString + NewLine);
                        break;
                }
                var cmd = _protocol.CommandSendTransparentData(_configParams.PasswordWrite, TransparentDestination.Modem, transparentCommands);    // Создаем команду
                SendCommand(cmd, out var answer);
                if (Utils.Length(answer) == 0)                                                          // Ответ не был получен
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnSendModemCommand - Fail, Answer timeout");
                    _configParams.ConfigCallback.OnSendModemCommand(false, LocalizedTextHelper.ErrorAnswerTimeout, null, null);
                    return;
                }
                if (!_protocol.DecodeTransparentData(answer, out var commandHeader, out var transparentAnswers))        // Пытаемся декодировать ответ
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnSendModemCommand - Fail, Decode error");
                    _configParams.ConfigCallback.OnSendModemCommand(false, LocalizedTextHelper.ErrorAnswerDecode, null, null);
                    return;
                }
                // Exactly one transparent answer with data is required, because one block was
                // sent. An empty or missing list, or a list of two, counts as an answer error.
                if (commandHeader.ErrorCode != ErrorCode.NoError || Utils.Length(transparentAnswers) != 1 || Utils.Length(transparentAnswers[0].Answer) == 0)                      // В ответе присутствует ошибка
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnSendModemCommand - Fail, Answer error");
                    _configParams.ConfigCallback.OnSendModemCommand(false, LocalizedTextHelper.ErrorAnswerError, null, null);
                    return;
                }
                // The modem reply is decoded as ASCII, so any byte above 0x7F becomes '?'. The raw
                // text is passed to the callback in every outcome of this branch.
                var analyzeAnswer = Encoding.ASCII.GetString(transparentAnswers[0].Answer);
                if (modemCommandParams.Command == ModemCommand.Status)
                {
                    // Only '\n' characters are trimmed from both ends. For example, "OK\n" matches
                    // and yields MessageConnected, while any other reply is a failure that still
                    // carries the text.
                    if (analyzeAnswer.Trim(NewLine) != "OK")
                    {
                        if (_log.IsTrace(TraceLevel.Error))
                            _log.Log("LpWanConfig.OnSendModemCommand - Fail, Answer error");
                        _configParams.ConfigCallback.OnSendModemCommand(false, LocalizedTextHelper.ErrorAnswerError, null, analyzeAnswer);
                    }
                    else
                        _configParams.ConfigCallback.OnSendModemCommand(true, null, LocalizedTextHelper.MessageConnected, analyzeAnswer);
                    return;
                }
                // For every command other than Status, any non-empty reply is a success; the text
                // is not checked.
                _configParams.ConfigCallback.OnSendModemCommand(true, null, null, analyzeAnswer);
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnSendModemCommand - OK");
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.OnSendModemCommand");
                _configParams.ConfigCallback.OnSendModemCommand(false, new LocalizedText(ex.Message), null, null);
            }
        }


        //
        // OnSendMeterCommand2
        //
        // Parameters:
        //      state               - state (command params)
        //
        private void OnSendMeterCommand2(object state)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnSendMeterCommand2, State={0}", Utils.ValueToStr(state));
                var commmandParams = (MeterCommandParams)state;
                TransparentCommand[] transparentCommands =
                {
                    new TransparentCommand {
                        // The caller's bytes are sent as they are, with no meter protocol framing
                        // added here.
                        Command = commmandParams.CommandBytes,
                        Timeout = new Period { Type=PeriodType.Seconds, Value=_configParams.AnswerTimeout }
                    }
                };
                var cmd = _protocol.CommandSendTransparentData(_configParams.PasswordWrite, TransparentDestination.Meter, transparentCommands);       // Создаем команду
                // The meter number in decimal text becomes the serial number in the command
                // header. For example, meter 12 is sent as "12" with MeterType.MeterNumber.
                var meterNumber = commmandParams.MeterNumber.ToString();
                // Uses the five-argument SendCommand to get the serial number from the last
                // decoded package, which is reported to the caller instead of the number sent.
                SendCommand(cmd, _configParams.AnswerTimeout * ConnectTimeout, meterNumber, out var serialNumber, out var answer);
                if (Utils.Length(answer) == 0)                                                          // Ответ не был получен
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnSendMeterCommand2 - Fail, Answer timeout");
                    _configParams.ConfigCallback.OnSendMeterCommand(false, null, null, LocalizedTextHelper.ErrorAnswerTimeout, null, null, null);
                    return;
                }
                if (!_protocol.DecodeTransparentData(answer, out var commandHeader, out var transparentAnswers))        // Пытаемся декодировать ответ
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnSendMeterCommand2 - Fail, Decode error");
                    _configParams.ConfigCallback.OnSendMeterCommand(false, null, null, LocalizedTextHelper.ErrorAnswerDecode, null, null, null);
                    return;
                }
                if (commandHeader.ErrorCode != ErrorCode.NoError || Utils.Length(transparentAnswers) != 1 || Utils.Length(transparentAnswers[0].Answer) == 0)                      // В ответе присутствует ошибка
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnSendMeterCommand2 - Fail, Answer error");
                    _configParams.ConfigCallback.OnSendMeterCommand(false, null, null, LocalizedTextHelper.ErrorAnswerError, null, null, null);
                    return;
                }
                // Passes the time from the answer's command header and the raw reply bytes. The
                // other slots in the callback stay null for raw commands.
                _configParams.ConfigCallback.OnSendMeterCommand(true, commandHeader.DateTime, serialNumber, null, null, transparentAnswers[0].Answer, null);
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnSendMeterCommand2 - OK");
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.OnSendMeterCommand2");
                _configParams.ConfigCallback.OnSendMeterCommand(false, null, null, new LocalizedText(ex.Message), null, null, null);
            }
        }


        //
        // OnWriteFirmware
        //
        // Parameters:
        //      state               - state (FirmwareDataParams)
        //
        private void OnWriteFirmware(object state)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnWriteFirmware, State={0}", Utils.ValueToStr(state));
                var paramsFirmware = (FirmwareDataParams)state;
                var cmd = _protocol.CommandWriteFirmware(_configParams.PasswordWrite, paramsFirmware);                      // Создаем команду
                byte[] answer;
                // With AnswerRequired false, the timeout is 0, so SendCommand writes the packages
                // and returns at once without reading, leaving answer null.
                if (paramsFirmware.AnswerRequired)
                    SendCommand(cmd, null, out answer);
                else
                    SendCommand(cmd, 0, null, out _, out answer);
                // When no answer is required, OnWriteFirmware is never called on success. Only an
                // exception produces a callback in that mode, so the caller must not wait for one
                // per block.
                if (paramsFirmware.AnswerRequired)
                {
                    if (Utils.Length(answer) == 0)                                                          // Ответ не был получен
                    {
                        if (_log.IsTrace(TraceLevel.Error))
                            _log.Log("LpWanConfig.OnWriteFirmware - Fail, Answer timeout");
                        _configParams.ConfigCallback.OnWriteFirmware(false, LocalizedTextHelper.ErrorAnswerTimeout, default);
                        return;
                    }
                    if (!_protocol.DecodeWriteFirmware(answer, out var commandHeader, out var firmwareReceiveParams))        // Пытаемся декодировать ответ
                    {
                        if (_log.IsTrace(TraceLevel.Error))
                            _log.Log("LpWanConfig.OnWriteFirmware - Fail, Decode error");
                        _configParams.ConfigCallback.OnWriteFirmware(false, LocalizedTextHelper.ErrorAnswerDecode, default);
                        return;
                    }
                    if (commandHeader.ErrorCode != ErrorCode.NoError)                                  // В ответе присутствует ошибка
                    {
                        if (_log.IsTrace(TraceLevel.Error))
                            _log.Log("LpWanConfig.OnWriteFirmware - Fail, Answer error");
                        _configParams.ConfigCallback.OnWriteFirmware(false, LocalizedTextHelper.ErrorAnswerError, default);
                        return;
                    }
                    _configParams.ConfigCallback.OnWriteFirmware(true, null, firmwareReceiveParams);
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnWriteFirmware - OK");
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.OnWriteFirmware");
                _configParams.ConfigCallback.OnWriteFirmware(false, new LocalizedText(ex.Message), default);
            }
        }


        //
        // OnSetTcpConnect
        //
        // Parameters:
        //      state               - state (connect params)
        //
        private void OnSetTcpConnect(object state)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnSetTcpConnect, State={0}", Utils.ValueToStr(state));
                var paramsConnect = (ConnectParams)state;
                var cmd = _protocol.CommandSetTcpConnect(_configParams.PasswordWrite, paramsConnect);                       // Создаем команду
                SendCommand(cmd, null, out var answer);
                if (Utils.Length(answer) == 0)                                                                              // Ответ не был получен
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnSetTcpConnect - Fail, Answer timeout");
                    _configParams.ConfigCallback.OnSetTcpConnect(false, LocalizedTextHelper.ErrorAnswerTimeout, default, default);
                    return;
                }
                // paramsConnect is overwritten with the params decoded from the answer. The
                // callback below therefore reports what the device returned, along with its
                // connection state.
                if (!_protocol.DecodeSetTcpConnect(answer, out var commandHeader, out paramsConnect, out var connectState))      // Пытаемся декодировать ответ
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnSetTcpConnect - Fail, Decode error");
                    _configParams.ConfigCallback.OnSetTcpConnect(false, LocalizedTextHelper.ErrorAnswerDecode, default, default);
                    return;
                }
                if (commandHeader.ErrorCode != ErrorCode.NoError)                                                              // В ответе присутствует ошибка
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnSetTcpConnect - Fail, Answer error");
                    _configParams.ConfigCallback.OnSetTcpConnect(false, LocalizedTextHelper.ErrorAnswerError, default, default);
                    return;
                }
                _configParams.ConfigCallback.OnSetTcpConnect(true, null, paramsConnect, connectState);
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnSetTcpConnect - OK");
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanConfig.OnSetTcpConnect");
                _configParams.ConfigCallback.OnSetTcpConnect(false, new LocalizedText(ex.Message), default, default);
            }
        }


        //
        // OnKeepAliveTimer
        //
        // Parameters:
        //      sender              - sender object
        //      args                - elapsed arguments
        //
        private void OnKeepAliveTimer(object sender, ElapsedEventArgs args)
        {
            try
            {
                // Also skips polls before Connect finishes. In SCEF mode ConnectComplete is always
                // true, so polling starts as soon as the timer runs.
                if (!ConnectComplete || ProcessComplete)                                                    // Не закончили соединяться
                    return;
                lock (_lock)                                                                                // Блокируем для потоко-независимости
                {
                    // The stopwatch is not running until the first tick, so the first eligible
                    // tick always polls. After that, a poll happens only when no command was
                    // written for KeepAlivePeriod, since SendCommand restarts the stopwatch on
                    // each write.
                    if (_keepAlive.IsRunning && _keepAlive.ElapsedMilliseconds < KeepAlivePeriod)           // Период опроса не истек
                        return;
                    // Restarted under _lock before sending, so a second tick arriving while this
                    // poll waits on _lockChannel returns early instead of queuing another poll.
                    _keepAlive.Restart();                                                                   // Считаем таймаут
                }
                if (_log.IsTrace(TraceLevel.Info))
                        _log.Log("LpWanConfig.OnKeepAliveTimer, Read meter state");
                var cmd = _protocol.CommandReadMeterState();                                                // Создаем команду
                SendCommand(cmd, out var answer);
                // Checked again because SendCommand can wait on _lockChannel and then for
                // AnswerTimeout. A Disconnect, Reboot or Dispose in that time must not be reported
                // as a lost connection.
                if (!ConnectComplete || ProcessComplete)                                                    // Пользователь завершил работу
                    return;
                if (Utils.Length(answer) == 0)                                                              // Ответ не был получен
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnKeepAliveTimer - Fail, Answer timeout");
                    // Each failed check clears the flag, so later requests are refused until
                    // Connect runs again. In SCEF mode the property still reads as connected.
                    _connectComplete = false;
                    _configParams.ConfigCallback.OnConnectionLost();                                        // Пропало соединение
                    return;
                }
                if (!_protocol.DecodeMeterState(answer, out var commandHeader, out _))                      // Пытаемся декодировать ответ
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnKeepAliveTimer - Fail, Decode error");
                    _connectComplete = false;
                    _configParams.ConfigCallback.OnConnectionLost();                                        // Пропало соединение
                    return;
                }
                if (commandHeader.ErrorCode != ErrorCode.NoError)                                              // В ответе присутствует ошибка
                {
                    if (_log.IsTrace(TraceLevel.Error))
                        _log.Log("LpWanConfig.OnKeepAliveTimer - Fail, Answer error");
                    _connectComplete = false;
                    _configParams.ConfigCallback.OnConnectionLost();                                        // Пропало соединение
                    return;
                }
                if (_log.IsTrace(TraceLevel.Info))
                    _log.Log("LpWanConfig.OnKeepAliveTimer - OK");
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. The timer keeps firing, and the connection state is
                // left as it was.
                _log.LogException(ex, "LpWanConfig.OnKeepAliveTimer");
            }
        }


        //
        // SendCommand
        //
        // Parameters:
        //      command             - command
        //      answer              - answer
        // Remarks:
        //      Must to run in a single thread
        //
        private void SendCommand(byte[] command, out byte[] answer)
        {
            // Waits AnswerTimeout seconds with no meter number, so the command goes out with
            // MeterType.None and the returned serial number is dropped.
            SendCommand(command, _configParams.AnswerTimeout * ConnectTimeout, null, out var _, out answer);                     // Выполняем команду
        }


        //
        // SendCommand
        //
        // Parameters:
        //      command             - command
        //      meterNumber         - meter number
        //      answer              - answer
        // Remarks:
        //      Must to run in a single thread
        //
        private void SendCommand(byte[] command, string meterNumber, out byte[] answer)
        {
            // Same window as the two-argument form, but a non-empty meter number makes the command
            // go out with MeterType.MeterNumber.
            SendCommand(command, _configParams.AnswerTimeout * ConnectTimeout, meterNumber, out _, out answer);                    // Выполняем команду
        }


        //
        // SendCommand
        //
        // Parameters:
        //      command             - command
        //      timeout             - timeout, milliseconds
        //      meterNumber         - meter number
        //      serialNumber        - serial number
        //      answer              - answer
        // Remarks:
        //      Must to run in a single thread
        //
        private void SendCommand(byte[] command, int timeout, string meterNumber, out string serialNumber, out byte[] answer)
        {
            if (_log.IsTrace(TraceLevel.Info) && Utils.Length(command) > 0)
                _log.Log("LpWanConfig.SendCommand, Command={0}, Timeout={1}, MeterNumber={2}", Utils.ValueToStr(command), timeout, meterNumber);
            // The whole exchange, from opening the channel to reading the answer, runs under this
            // lock, so concurrent workers and keep-alive polls take turns on the channel.
            lock (_lockChannel)
            {
                answer = null;
                // Opens the channel lazily on first use; Dispose is the only place that closes it.
                if (!_configParams.Channel.IsOpen)                                              // Не окрыт
                    _configParams.Channel.Open();                                               // Открываем
                // Drops bytes left from earlier exchanges before writing, so an old reply is not
                // taken as the answer to this command.
                _configParams.Channel.PurgeBuffers();                                           // Чистим буфера
                // Writes the corrected value back to the shared params. A count of 0 or less
                // becomes 1, so every later call sends once.
                if (_configParams.CountTrySend <= 0)                                            // Количество попыток передачи
                    _configParams.CountTrySend = 1;
                // Starts as the requested meter number and is replaced by the serial of each
                // decoded package. Callers therefore receive the device's own serial when an
                // answer arrives.
                serialNumber = meterNumber;                                                     // S/N
                var meterType = MeterType.None;
                if (Utils.Length(serialNumber) > 0)
                    meterType = MeterType.MeterNumber;
                // -1 tells the receive hook that no command number is awaited. It stays -1 for the
                // whole call when command is empty.
                _waitCommandNumber = -1;
                // Each attempt writes the command afresh with a new number. An answer for an
                // earlier number that arrives late is then ignored by the check below.
                for (var stepWrite = 0; stepWrite < _configParams.CountTrySend; ++stepWrite)    // Выполняем команду несколько раз
                {
                    if (Utils.Length(command) > 0)                                              // Только если требуется отправка запроса
                    {
                        // Increments before use, so the number written and the one awaited are
                        // always equal.
                        _commandNumber++;
                        _waitCommandNumber = _commandNumber;
                        var commandParams = new CommandParams                                   // Создаем команду
                        {
                            MeterType = meterType,                                              // Тип прибора
                            SerialNumber = serialNumber,                                        // Серийный номер
                            CommandNumber = _commandNumber,                                     // Номер команды
                            PackageNumber = 0,                                                  // Номер пакета
                            Response = false,
                            Compressed = false,                                                 // Сжатие
                            Encrypted = Utils.Length(_configParams.PasswordDecrypt) > 0,        // Наличие шифрования
                            Acknowledgment = false,                                             // Требуется подтверждение?
                            PasswordEncrypt = _configParams.PasswordDecrypt,                    // Пароль шифрования
                            MaxPackageSize = _configParams.MaxPackageSize                       // Макс. размер пакета
                        };
                        // The command may be split into several packages, using MaxPackageSize and
                        // the encryption settings in commandParams. All of them are written before
                        // reading starts.
                        var packagesWrite = _protocol.CreatePackages(commandParams, command);   // Бъем на пакеты
                        for (var stepPackages = 0; stepPackages < Utils.Count(packagesWrite); ++stepPackages)
                        {
                            byte[] package;
                            // Only in optical port mode is each package copied into a new array
                            // with one leading 0xFF byte.
                            if (_configParams.Mode == LpWanConfigMode.OpticalPort)              // В случае OpticalPort добавляем в начало пакета байт 0xFF
                                Utils.AddArrays(new byte[] { 0xFF }, packagesWrite[stepPackages], int.MaxValue, out package);
                            else
                                package = packagesWrite[stepPackages];
                            _configParams.Channel.WriteCommand(package, 0, Utils.Length(package));
                        }
                        // Any command written counts as activity and postpones the next keep-alive
                        // poll by a full KeepAlivePeriod.
                        lock (_lock)                                                            // Блокируем для потоко-независимости
                        {
                            if (_keepAlive.IsRunning)
                                _keepAlive.Restart();                                           // Считаем таймаут
                        }
                        // A zero timeout means send only. The break leaves the retry loop before
                        // the receive window, so answer stays null and later attempts are skipped.
                        if (timeout == 0)
                            break;
                    }
                    // Starts each attempt's receive window with no packages, so parts of an
                    // earlier answer are not combined with new ones.
                    _packages.Clear();
                    _receiveTimer.Restart();                                                    // Перезапуск таймера
                    // Data already waiting before the first read sets the flag at once; otherwise
                    // it starts false for this window.
                    _forceDecode = _configParams.Channel.ReceiveSize > 0;                       // Данные уже были присланы
                    do
                    {
                        var receiveDataSize = _configParams.Channel.ReceiveSize;
                        var package = _configParams.Channel.ReadCommand(ReadTimeout);
                        // If a read left the channel's pending size unchanged and non-zero, bytes
                        // are sitting unconsumed. The flag is then set so later reads pass force
                        // decode to ReceivePackage.
                        if (receiveDataSize == _configParams.Channel.ReceiveSize && receiveDataSize > 0)
                            _forceDecode = true;
                        // Packages that fail DecodePackage are skipped, and the loop reads again
                        // within the same window.
                        if (Utils.Length(package) > 0 && _protocol.DecodePackage(package, 0, Utils.Length(package), out var packageParams))     // Декодируем пакет
                        {
                            // Taken from every package that decodes, including packages of
                            // unexpected answers, so the reported serial is that of the last
                            // package decoded.
                            serialNumber = packageParams.SerialNumber;                              // S/N
                            _packages.Add(packageParams);                                           // Добавляем пакет
                            if (_protocol.DecodeCommand(_packages, _configParams.PasswordDecrypt, out packageParams, out var decCommand))    // Декодируем команду
                            {
                                // With no command written, the first decoded command is accepted
                                // whatever its number. Otherwise only the current _commandNumber
                                // matches, and other numbers are logged and the read continues.
                                if (Utils.Length(command) == 0 || packageParams.CommandNumber == _commandNumber)
                                {
                                    answer = decCommand;                                            // Получили команду
                                    break;
                                }
                                if (_log.IsTrace(TraceLevel.Warning))
                                    _log.LogWarning("LpWanConfig.SendCommand, Received unexpected answer, WaitCommandNumber={0}, ReceiveCommandNumber={1}", _commandNumber, packageParams.CommandNumber);
                            }
                        }
                    }
                    while (_receiveTimer.ElapsedMilliseconds < timeout && !_processComplete);
                    // Stops retrying once an answer arrived or Dispose was called. Otherwise, when
                    // a command was sent, the next attempt writes it again with a new command
                    // number.
                    if (answer != null || _processComplete)
                        break;
                    // With nothing to send, retrying cannot help, so one receive window is the
                    // whole call.
                    if (Utils.Length(command) == 0)
                        break;
                }
            }
            // Logged outside _lockChannel. Calls that neither sent nor received anything write no
            // log line.
            if (_log.IsTrace(TraceLevel.Info) && (Utils.Length(command) > 0 || Utils.Length(answer) > 0))
                _log.Log("LpWanConfig.SendCommand - OK, SerialNumber={0}, Answer={1}", serialNumber, Utils.ValueToStr(answer));
        }


        //
        // ReceiveCommand
        //
        private int ReceiveCommand(byte[] data, ref int length)
        {
            // Called by the channel with its buffer. It reads _waitCommandNumber and _forceDecode
            // as last set by SendCommand, so its result depends on which exchange is in progress.
            return _protocol.ReceivePackage(data, ref length, _waitCommandNumber, _forceDecode, _configParams.MaxPackageSize);
        }


        private bool ConnectComplete
        {
            get
            {
                // SCEF mode counts as connected whatever the flag holds, so in that mode requests
                // are accepted without Connect and keep-alive failures never block them.
                lock (_lock)
                    return _connectComplete || _configParams.Mode == LpWanConfigMode.SCEF;
            }
            set
            {
                lock (_lock)
                    _connectComplete = value;
            }
        }


        /// <summary>
        /// Read under _lock by the keep-alive handler. SendCommand and OnConnect read the field
        /// directly inside their loops.
        /// </summary>
        private bool ProcessComplete
        {
            get
            {
                lock (_lock)
                    return _processComplete;
            }
            set
            {
                lock (_lock)
                    _processComplete = value;
            }
        }


        /// <summary>
        /// Seconds from the session params converted to milliseconds. For example,
        /// KeepAliveInterval 60 gives 60000 ms between polls when the channel is idle.
        /// </summary>
        private int KeepAlivePeriod => _configParams.KeepAliveInterval * ConnectTimeout;

    }

}
