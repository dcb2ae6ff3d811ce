/*
 * Manages commands to LPWAN meters over one UDP socket and routes what the meters send back. Each
 * public command method encodes a request with the protocol object and stores it as a pending
 * command in the database from the client parameters. The request is sent at once only if that
 * meter sent a package within the last NTP_INTERVAL milliseconds; otherwise it waits for the
 * meter's next datagram. Incoming datagrams are received asynchronously, split into packages,
 * acknowledged on request and reassembled per meter. Each finished command goes to the answer
 * handlers, which report through CommandComplete, or to the push handlers, which report through
 * ReceiveData. A one-minute timer fails commands that waited too long; per-meter receive state is
 * guarded by _lockReceive and the socket by _lock.
 */
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types.Log;
using Syretec.Types;

using System;
using System.Timers;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using System.Diagnostics;

namespace Syretec.Mercury.LpWan.Client
{
    /// <summary>
    /// Implements IDisposable so Dispose can close the socket and stop the expiry timer. Instances
    /// are used from several threads at once: caller threads issue commands, receive tasks process
    /// datagrams and timer ticks expire commands. Shared state is therefore reached only through
    /// _lock, _lockReceive or the database object in the client parameters.
    /// </summary>
    public class LpWanClient: IDisposable
    {
        #region Public

        /// <summary>
        /// Only prepares state. The listening endpoint covers every local address on the configured
        /// UDP port, and the socket itself is created later by Open, or on demand by InitServer.
        /// The expiry timer starts here, before any socket exists; its handler returns early while
        /// the client is closed, so ticks before Open cost only a log line.
        /// </summary>
        public LpWanClient(LpWanClientParams clientParams)
        {
            _clientParams = clientParams;
            _log = clientParams.Log;
            // IPEndPoint rejects ports outside 0 to 65535 with ArgumentOutOfRangeException, so a
            // bad UdpServerPort makes the constructor throw rather than Open.
            _endPoint = new IPEndPoint(IPAddress.Any, (int)clientParams.UdpServerPort);

            _udpClient = null;
            // Ticks every 60000 ms, so a command can be failed up to about a minute after its
            // timeout is actually reached. AutoReset keeps it repeating, and setting Enabled
            // starts it immediately.
            _timeoutTimer = new Timer(60000);
            _timeoutTimer.Elapsed += OnTimeoutTimer;
            _timeoutTimer.AutoReset = true;
            _timeoutTimer.Enabled = true;
        }

        /// <summary>
        /// Closes the socket before disposing the timer. Close makes later IsOpen checks false, so
        /// receive callbacks and timer ticks that begin after this point take their early return
        /// instead of using a socket that is going away.
        /// </summary>
        public void Dispose()
        {
            if (IsOpen())
            {
                Close();
            }
            _timeoutTimer.Dispose();
        }

        /// <summary>
        /// The client counts as open simply when a socket object exists. Open, Close and the
        /// receive error path all replace _udpClient under the same lock, so this read sees a
        /// consistent value.
        /// </summary>
        public bool IsOpen()
        {
            lock (_lock)
            {
                return (_udpClient != null);
            }
        }

        /// <summary>
        /// Works both as a first open and as a reopen: any existing socket is closed and replaced
        /// by a new one bound to the same endpoint, and the first asynchronous receive is started
        /// with that socket as state. Returns false and logs when binding fails, for example when
        /// the port is already taken; the command methods turn that into false through InitServer.
        /// </summary>
        public bool Open()
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.Open, ClientParams={0}, Version={1}", Utils.ValueToStr(_clientParams), VERSION);
                }

                lock (_lock)
                {
                    // Closing the previous socket ends its receive loop; its pending callback
                    // lands in ReceiveCallback, which only logs an ObjectDisposedException at
                    // verbose level.
                    _udpClient?.Close();
                    _udpClient = new UdpClient(_endPoint);
                    // Receiving uses one outstanding BeginReceive at a time, and each completion
                    // in ReceiveCallback starts the next one. Without this first call nothing
                    // would ever be read. Passing the socket as state lets ReceiveCallback tell
                    // later whether a failing socket is still the current one.
                    _udpClient.BeginReceive(ReceiveCallback, _udpClient);
                }

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.Open - OK");
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.Open");
                // Leaves the client closed, so the next command method tries to open it again
                // through InitServer.
                _udpClient = null;
                return false;
            }
        }

        /// <summary>
        /// Returns true also when nothing was open. Afterwards IsOpen is false, which stops the
        /// receive loop from re-arming and makes timer ticks skip expiry. Close does not touch the
        /// stored commands; they stay in the database with whatever state they had.
        /// </summary>
        public bool Close()
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.Close");
                }

                lock (_lock)
                {
                    _udpClient?.Close();
                    _udpClient = null;
                }

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.Close - OK");
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.Close");
                _udpClient = null;
                return false;
            }
        }

        /// <summary>
        /// Looks a command up by the id a command method returned, not by its one-byte wire number.
        /// Returns false with state None when the database has no such command. That is the normal
        /// result once an answer has been processed, or once the command failed or expired, because
        /// those paths delete it. The final outcome reaches the caller through the CommandComplete
        /// callbacks instead.
        /// </summary>
        public bool GetCommandState(MeterParams meterParams, int commandId, out CommandState commandState)
        {
            commandState = CommandState.None;
            try
            {
                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log(
                        "LpWanClient.GetCommandState, MeterParams={0}, CommandId={1}",
                        Utils.ValueToStr(meterParams),
                        commandId
                    );
                }

                CommandSettings command;
                // Resolves to the int overload, which asks the database by command id. The byte
                // overload is the one ReceiveAnswer uses to match answers by wire number.
                if (!GetCommand(meterParams, commandId, out command))
                {
                    if (_log.IsTrace(TraceLevel.Verbose))
                    {
                        _log.Log("LpWanClient.GetCommandState - False, No command");
                    }
                    return false;
                }

                // The state is whatever the database holds right now, for example WaitMeter before
                // sending or WaitAnswer after the packages went out.
                commandState = command.CommandState;

                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.GetCommandState - OK, CommandReadState={0}", Utils.ValueToStr(commandState));
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.GetCommandState");
                return false;
            }
        }

        #endregion

        #region Public commands

        /// <summary>
        /// Every public command method follows this shape: open the socket if needed, encode the
        /// request, store it as a pending command and try to send it. True only means the command
        /// was queued. The answer, an error or a timeout arrives later through the CommandComplete
        /// callback whose CommandCompleteParams.CommandId equals commandId. Any exception, such as
        /// a failed open or a missing meter password for an encrypted command, gives false with
        /// commandId left at 0.
        /// </summary>
        public bool ReadMeterState(CmndParams cmndParams, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadMeterState, CmndParams={0}", Utils.ValueToStr(cmndParams));
                }

                // Throws when the socket cannot be opened; the catch below turns that into a false
                // return before anything is stored.
                InitServer();

                // This kind tag is stored with the command and later chooses both the answer
                // handler in ReceiveAnswer and the failure callback in OnCommandError.
                CommandToMeter cmndToMeter = CommandToMeter.ReadMeterState;
                byte[] command = _protocol.CommandReadMeterState();

                // Also tries to send. The packages go out immediately only if this meter sent
                // something within the last NTP_INTERVAL milliseconds. Otherwise they wait in the
                // database until the meter's next datagram arrives.
                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadMeterState - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReadMeterState");
                return false;
            }
        }

        /// <summary>
        /// Same flow as ReadMeterState. The answer is decoded by OnReadMeterPassport and delivered
        /// through OnReadMeterPassport on CommandComplete.
        /// </summary>
        public bool ReadMeterPassport(CmndParams cmndParams, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadMeterPassport, CmndParams={0}", Utils.ValueToStr(cmndParams));
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.ReadMeterPassport;
                byte[] command = _protocol.CommandReadMeterPassport();

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadMeterPassport - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReadMeterPassport");
                return false;
            }
        }

        /// <summary>
        /// The time range, record limit and archive number are passed unchanged to the protocol
        /// encoder. maxCount and archiveNumber are bytes, so their type limits both to 0..255. The
        /// answer comes back through OnReadArchive, together with the archive number decoded from
        /// it.
        /// </summary>
        public bool ReadArchive(CmndParams cmndParams, DateTime startTime, DateTime endTime, byte maxCount, byte archiveNumber, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log(
                        "LpWanClient.ReadArchive, CmndParams={0}, StartTime={1}, EndTime={2}, MaxCount={3}, ArchiveNumber={4}",
                        Utils.ValueToStr(cmndParams),
                        Utils.ValueToStr(startTime),
                        Utils.ValueToStr(endTime),
                        maxCount,
                        archiveNumber
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.ReadArchive;
                // The encoder gets the DateTime values as given; any time zone handling is up to
                // the protocol object.
                byte[] command = _protocol.CommandReadArchive(startTime, endTime, maxCount, archiveNumber);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadArchive - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReadArchive");
                return false;
            }
        }

        /// <summary>
        /// Requests only the listed value types. The command is stored under the ReadInstants kind,
        /// the same kind ReadAllInstantaneous uses, so both are answered through
        /// OnReadInstantaneous.
        /// </summary>
        public bool ReadInstantaneous(CmndParams cmndParams, Mercury.LpWan.Protocol.ValueType[] valueTypes, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadInstants, CmndParams={0}, ValueTypes={1}", Utils.ValueToStr(cmndParams), Utils.ValueToStr(valueTypes));
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.ReadInstants;
                byte[] command = _protocol.CommandReadInstantaneous(valueTypes);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadInstants - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReadInstants");
                return false;
            }
        }

        /// <summary>
        /// Differs from ReadInstantaneous only in the encoded request, which asks for every value.
        /// Because both share the ReadInstants kind, the caller can tell them apart in the callback
        /// only by command id.
        /// </summary>
        public bool ReadAllInstantaneous(CmndParams cmndParams, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadAllInstantaneous, CmndParams={0}", Utils.ValueToStr(cmndParams));
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.ReadInstants;
                byte[] command = _protocol.CommandAllInstantaneous();

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadAllInstantaneous - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReadAllInstantaneous");
                return false;
            }
        }

        /// <summary>
        /// Reads entries of one journal type within a time window, capped at maxEvents, which is a
        /// byte and so at most 255 per request. The result arrives as EventsParams through
        /// OnReadEvents.
        /// </summary>
        public bool ReadEvents(CmndParams cmndParams, DateTime startTime, DateTime endTime, byte maxEvents, JournalType journalType, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log(
                        "LpWanClient.ReadEvents, CmndParams={0}, StartTime={1}, EndTime={2}, JournalType={3}, MaxEvents={4}",
                        Utils.ValueToStr(cmndParams),
                        Utils.ValueToStr(startTime),
                        Utils.ValueToStr(endTime),
                        Utils.ValueToStr(journalType),
                        maxEvents
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.ReadEvents;
                byte[] command = _protocol.CommandReadEvents(startTime, endTime, maxEvents, journalType);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadEvents - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReadEvents");
                return false;
            }
        }

        /// <summary>
        /// Reads the listed configuration items. Like ReadAllConfiguration it is stored as
        /// ReadConfigs, so both answers go through OnReadConfiguration with a ConfigParams array.
        /// </summary>
        public bool ReadConfiguration(CmndParams cmndParams, ConfigType[] configTypes, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadConfigs, CmndParams={0}, Configs={1}", Utils.ValueToStr(cmndParams), Utils.ValueToStr(configTypes));
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.ReadConfigs;
                byte[] command = _protocol.CommandReadConfiguration(configTypes);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadConfigs - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReadConfigs");
                return false;
            }
        }

        /// <summary>
        /// Asks for the whole configuration with one encoded request and shares the ReadConfigs
        /// kind with ReadConfiguration.
        /// </summary>
        public bool ReadAllConfiguration(CmndParams cmndParams, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadAllConfiguration, CmndParams={0}", Utils.ValueToStr(cmndParams));
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.ReadConfigs;
                byte[] command = _protocol.CommandAllConfiguration();

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadAllConfiguration - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReadAllConfiguration");
                return false;
            }
        }

        /// <summary>
        /// Same flow as the other read commands. The answer must be an LcdParams message and is
        /// delivered through OnReadLcdParams.
        /// </summary>
        public bool ReadLcdParams(CmndParams cmndParams, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadLcdParams, CmndParams={0}", Utils.ValueToStr(cmndParams));
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.ReadLcdParams;
                byte[] command = _protocol.CommandReadLcdParams();

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadLcdParams - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReadLcdParams");
                return false;
            }
        }

        /// <summary>
        /// Reads the tariff schedule. The answer is decoded into ScheduleParams&lt;byte&gt;, the
        /// same type WriteTariffSchedule sends.
        /// </summary>
        public bool ReadTariffSchedule(CmndParams cmndParams, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadTariffSchedule, CmndParams={0}", Utils.ValueToStr(cmndParams));
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.ReadTariffSchedule;
                byte[] command = _protocol.CommandReadTariffSchedule();

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.ReadTariffSchedule - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReadTariffSchedule");
                return false;
            }
        }

        /// <summary>
        /// Write commands carry the write password inside the encoded request; here and in the
        /// other write methods it appears only as *** in the log. The meter answers with the
        /// configuration types it accepted, which OnWriteConfiguration passes on.
        /// </summary>
        public bool WriteConfiguration(CmndParams cmndParams, String writePassword, ConfigParams[] configParams, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.WriteConfigs, CmndParams={0}, WritePassword={1}, Configs={2}",
                        Utils.ValueToStr(cmndParams),
                        "***",
                        Utils.ValueToStr(configParams)
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.WriteConfigs;
                byte[] command = _protocol.CommandWriteConfiguration(writePassword, configParams);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.WriteConfigs - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.WriteConfigs");
                return false;
            }
        }

        /// <summary>
        /// Setting the clock takes two exchanges, and this method queues only the first step,
        /// WriteTimeStart. When its answer arrives, OnWriteTimeStart builds and queues WriteTimeEnd
        /// under the same command id, using the options and password saved below. The caller gets
        /// one result through OnWriteTime: the failure of either step, or the outcome of the second
        /// step.
        /// </summary>
        public bool WriteTime(CmndParams cmndParams, String writePassword, WriteTimeParams timeParams, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.WriteTime, CmndParams={0}, WritePassword={1}, TimeParams={2}",
                        Utils.ValueToStr(cmndParams),
                        "***",
                        Utils.ValueToStr(timeParams)
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.WriteTimeStart;
                byte[] command = _protocol.CommandWriteTimeStart(writePassword, timeParams);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);
                // Saves the command options and password per meter for the second step. A later
                // WriteTime for the same meter overwrites them, so the second step uses the most
                // recently saved values.
                SetWriteParams(cmndParams, writePassword);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.WriteTime - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.WriteTime");
                return false;
            }
        }

        /// <summary>
        /// Switches the load state. OnWriteLoadState hands the LoadStateParams decoded from the
        /// answer to the callback.
        /// </summary>
        public bool WriteLoadState(CmndParams cmndParams, String writePassword, LoadStateParams loadState, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.WriteLoadState, CmndParams={0}, WritePassword={1}, LoadState={2}",
                        Utils.ValueToStr(cmndParams),
                        "***",
                        Utils.ValueToStr(loadState)
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.WriteLoadState;
                byte[] command = _protocol.CommandWriteLoadState(writePassword, loadState);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.WriteLoadState - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.WriteLoadState");
                return false;
            }
        }

        /// <summary>
        /// Writes a tariff schedule that takes effect from startTime. The answer carries a start
        /// time and a WriteScheduleParams value rather than the schedule itself.
        /// </summary>
        public bool WriteTariffSchedule(CmndParams cmndParams, string writePassword, DateTime startTime, ScheduleParams<byte> tariffSchedule, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log(
                        "LpWanClient.WriteTariffSchedule, CmndParams={0}, WritePassword={1}, StartTime={2}, TariffSchedule={3}",
                        Utils.ValueToStr(cmndParams),
                        "***",
                        Utils.ValueToStr(startTime),
                        Utils.ValueToStr(tariffSchedule)
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.WriteTariffSchedule;
                byte[] command = _protocol.CommandWriteTariffSchedule(writePassword, startTime, tariffSchedule);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.WriteTariffSchedule - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.WriteTariffSchedule");
                return false;
            }
        }

        /// <summary>
        /// Same shape as WriteTariffSchedule, but the schedule holds PushState entries; the answer
        /// goes through OnWritePushSchedule.
        /// </summary>
        public bool WritePushSchedule(CmndParams cmndParams, string writePassword, DateTime startTime, ScheduleParams<PushState> pushSchedule, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log(
                        "LpWanClient.WritePushSchedule, CmndParams={0}, WritePassword={1}, StartTime={2}, PushSchedule={3}",
                        Utils.ValueToStr(cmndParams),
                        "***",
                        Utils.ValueToStr(startTime),
                        Utils.ValueToStr(pushSchedule)
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.WritePushSchedule;
                byte[] command = _protocol.CommandWritePushSchedule(writePassword, startTime, pushSchedule);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.WritePushSchedule - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.WritePushSchedule");
                return false;
            }
        }

        /// <summary>
        /// Writes instantaneous values. The answer lists the value types the meter returned, which
        /// OnWriteInstants passes to the callback.
        /// </summary>
        public bool WriteInstants(CmndParams cmndParams, string writePassword, InstantaneousValue[] instantValues, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log(
                        "LpWanClient.WriteInstants, CmndParams={0}, WritePassword={1}, InstantValues={2}",
                        Utils.ValueToStr(cmndParams),
                        "***",
                        Utils.ValueToStr(instantValues)
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.WriteInstants;
                byte[] command = _protocol.CommandWriteInstants(writePassword, instantValues);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.WriteInstants - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.WriteInstants");
                return false;
            }
        }

        /// <summary>
        /// Writes LCD settings. The answer returns LcdValueParams, which OnWriteLcdParams passes to
        /// the callback.
        /// </summary>
        public bool WriteLcdParams(CmndParams cmndParams, string writePassword, LcdValueParams[] lcdValues, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log(
                        "LpWanClient.WriteLcdParams, CmndParams={0}, WritePassword={1}, LcdValues={2}",
                        Utils.ValueToStr(cmndParams),
                        "***",
                        Utils.ValueToStr(lcdValues)
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.WriteLcdParams;
                byte[] command = _protocol.CommandWriteLcdParams(writePassword, lcdValues);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.WriteLcdParams - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.WriteLcdParams");
                return false;
            }
        }

        /// <summary>
        /// Sends a batch of transparent commands to the given destination through the meter. The
        /// answer must be a TransparentData message and yields TransparentAnswer entries.
        /// </summary>
        public bool SendTransparentData(CmndParams cmndParams, string writePassword, TransparentDestination destination, TransparentCommand[] commands, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.SendTransparentData, CmndParams={0}, WritePassword={1}, Destination={2}, Commands={3}",
                        Utils.ValueToStr(cmndParams), 
                        "***", 
                        Utils.ValueToStr(destination), 
                        Utils.ValueToStr(commands)
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.SendTransparentData;
                byte[] command = _protocol.CommandSendTransparentData(writePassword, destination, commands);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.SendTransparentData - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.SendTransparentData");
                return false;
            }
        }

        /// <summary>
        /// Asks the meter to set up a TCP connection. Unlike most commands, it can stay stored
        /// after an answer: when the answer reports ConnectState.Init, OnSetTcpConnect keeps it so
        /// a later answer with the same command number still finds it.
        /// </summary>
        public bool SetTcpConnect(CmndParams cmndParams, string writePassword, ConnectParams connectParams, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.SetTcpConnect, CmndParams={0}, WritePassword={1}, ConnectParams={2}",
                        Utils.ValueToStr(cmndParams),
                        "***",
                        Utils.ValueToStr(connectParams)
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.SetTcpConnect;
                byte[] command = _protocol.CommandSetTcpConnect(writePassword, connectParams);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.SetTcpConnect - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.SetTcpConnect");
                return false;
            }
        }

        /// <summary>
        /// Firmware blocks can be sent without waiting for an answer.
        /// </summary>
        public bool WriteFirmware(CmndParams cmndParams, string writePassword, FirmwareDataParams dataParams, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.WriteFirmware, CmndParams={0}, WritePassword={1}, DataParams={2}",
                        Utils.ValueToStr(cmndParams),
                        "***",
                        Utils.ValueToStr(dataParams)
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.WriteFirmware;
                byte[] command = _protocol.CommandWriteFirmware(writePassword, dataParams);

                // With AnswerRequired false, the command is stored with noAnswer set. SendCommand
                // then deletes it right after its packages are sent, and no completion callback
                // follows unless sending fails. Otherwise it waits for an answer like any other
                // command.
                if (!dataParams.AnswerRequired)
                {
                    // Passing null for the id still draws a fresh one from GetCommandId; only the
                    // noAnswer flag differs from the short overload.
                    AddCommand(cmndParams, cmndToMeter, command, null, true, out commandId);
                }
                else
                {
                    AddCommand(cmndParams, cmndToMeter, command, out commandId);
                }

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.WriteFirmware - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.WriteFirmware");
                return false;
            }
        }

        /// <summary>
        /// Uses its own reboot password rather than the write password. A successful answer
        /// produces OnReboot with only the completion parameters and no payload.
        /// </summary>
        public bool Reboot(CmndParams cmndParams, string rebootPassword, out int commandId)
        {
            commandId = 0;
            try
            {
                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.Reboot, CmndParams={0}, RebootPassword={1}",
                        Utils.ValueToStr(cmndParams),
                        "***"
                    );
                }

                InitServer();

                CommandToMeter cmndToMeter = CommandToMeter.Reboot;
                byte[] command = _protocol.CommandReboot(rebootPassword);

                AddCommand(cmndParams, cmndToMeter, command, out commandId);

                if (_log.IsTrace(TraceLevel.Info))
                {
                    _log.Log("LpWanClient.Reboot - OK, CommandId={0}", commandId);
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.Reboot");
                return false;
            }
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Runs on a timer thread once a minute. It does nothing while the socket is closed.
        /// Otherwise it asks the database for every known meter and checks each on its own task, so
        /// a slow check for one meter does not hold up the others. Failures are logged and the next
        /// tick simply tries again.
        /// </summary>
        private void OnTimeoutTimer(object sender, ElapsedEventArgs args)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.OnTimeoutTimer");
                }

                // Expiry is suspended while closed, so commands stored before a Close keep their
                // times and are checked again only after a reopen.
                if (!IsOpen())
                {
                    if (_log.IsTrace(TraceLevel.Verbose))
                    {
                        _log.Log("LpWanClient.OnTimeoutTimer - False, UDP server is closed");
                    }
                    return;
                }

                IReadOnlyList<MeterParams> meters;
                // A null list from the database is treated as no meters.
                GetMeters(out meters);

                if (meters != null)
                {
                    foreach (MeterParams meterParams in meters)
                    {
                        // The task is not awaited. TimeoutMeter catches and logs its own
                        // exceptions, so nothing escapes from the task.
                        Task.Factory.StartNew(TimeoutMeter, meterParams);
                    }
                }

                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.OnTimeoutTimer - OK");
                }
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.OnTimeoutTimer");
            }
        }

        /// <summary>
        /// Applies two independent limits, both compared in minutes: CommandTimeout against the age
        /// since CreateTime, and AnswerTimeout against the age since SendTime. A default DateTime
        /// means that time was never set, so that limit is skipped. Math.Abs makes the comparison
        /// independent of which of the two times is later. An expired command goes through
        /// OnCommandError, which deletes it and fires the failure callback.
        /// </summary>
        private void TimeoutMeter(object state)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.TimeoutMeter, State={0}",
                        Utils.ValueToStr(state)
                    );
                }

                // The state object is the MeterParams that OnTimeoutTimer passed to StartNew.
                MeterParams meterParams = (MeterParams)state;
                IReadOnlyList<CommandSettings> commands;
                GetCommands(meterParams, out commands);

                if (commands != null)
                {
                    foreach (CommandSettings command in commands)
                    {
                        if (command.CreateTime != default(DateTime))
                        {
                            // Example: with CommandTimeout 30, a command created 31.5 minutes ago
                            // gives 31.5 >= 30 and is failed with TimeoutWaitMeter. One created 29
                            // minutes ago waits for a later tick.
                            if (Math.Abs((command.CreateTime - DateTime.UtcNow).TotalMinutes) >= _clientParams.CommandTimeout)
                            {
                                OnCommandError(meterParams, command, CommandState.TimeoutWaitMeter);
                            }
                        }

                        if (command.SendTime != default(DateTime))
                        {
                            // Example: with AnswerTimeout 5 and packages sent at 12:00:00, the
                            // tick at 12:04:30 (4.5 minutes) passes it by and the tick at 12:05:30
                            // (5.5 minutes) fails it with TimeoutWaitAnswer. SendCommand passes
                            // the send time to the database when it moves the command to
                            // WaitAnswer.
                            if (Math.Abs((command.SendTime - DateTime.UtcNow).TotalMinutes) >= _clientParams.AnswerTimeout)
                            {
                                OnCommandError(meterParams, command, CommandState.TimeoutWaitAnswer);
                            }
                        }
                    }
                }

                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.TimeoutMeter - OK");
                }
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.TimeoutMeter");
            }
        }

        /// <summary>
        /// Ends a command that will not get a valid answer. The command is deleted first, then the
        /// callback for its kind is called with the given failure state and an empty or default
        /// payload. Because of that order, GetCommandState called from inside the callback already
        /// returns false.
        /// </summary>
        private void OnCommandError(MeterParams meterParams, CommandSettings command, CommandState state)
        {
            if (_log.IsTrace(TraceLevel.Error))
            {
                _log.LogError(
                    "LpWanClient.OnCommandError, MeterParams={0}, Command={1}, State={2}",
                    Utils.ValueToStr(meterParams),
                    Utils.ValueToStr(command),
                    Utils.ValueToStr(state)
                );
            }

            // Deleting by command id also covers the WriteTimeEnd step, which reuses the id of its
            // WriteTimeStart.
            DeleteCommand(meterParams, command.CommandId);

            // No CommandHeader is set here, because the failure did not come from a meter answer.
            CommandCompleteParams commandComplete = new CommandCompleteParams()
            {
                CommandId = command.CommandId,
                CommandState = state,
                MeterParams = meterParams
            };
            switch (command.Command)
            {
                case CommandToMeter.ReadMeterState:
                {
                    _clientParams.CommandComplete.OnReadMeterState(commandComplete, default(MeterStateParams));
                    break;
                }
                case CommandToMeter.ReadMeterPassport:
                {
                    _clientParams.CommandComplete.OnReadMeterPassport(commandComplete, default(MeterPassport));
                    break;
                }
                case CommandToMeter.ReadArchive:
                {
                    _clientParams.CommandComplete.OnReadArchive(commandComplete, 0, null);
                    break;
                }
                case CommandToMeter.ReadInstants:
                {
                    _clientParams.CommandComplete.OnReadInstantaneous(commandComplete, null);
                    break;
                }
                case CommandToMeter.ReadEvents:
                {
                    _clientParams.CommandComplete.OnReadEvents(commandComplete, null);
                    break;
                }
                case CommandToMeter.ReadConfigs:
                {
                    _clientParams.CommandComplete.OnReadConfiguration(commandComplete, null);
                    break;
                }
                case CommandToMeter.ReadLcdParams:
                {
                    _clientParams.CommandComplete.OnReadLcdParams(commandComplete, default(LcdParams));
                    break;
                }
                case CommandToMeter.ReadTariffSchedule:
                {
                    _clientParams.CommandComplete.OnReadTariffSchedule(commandComplete, default(ScheduleParams<byte>));
                    break;
                }

                case CommandToMeter.WriteConfigs:
                {
                    _clientParams.CommandComplete.OnWriteConfiguration(commandComplete, null);
                    break;
                }
                // Either step of the clock write reports failure through the same callback, since
                // the caller holds one command id for both steps.
                case CommandToMeter.WriteTimeStart:
                case CommandToMeter.WriteTimeEnd:
                {
                    _clientParams.CommandComplete.OnWriteTime(commandComplete, default(WriteTimeResultParams));
                    break;
                }
                case CommandToMeter.WriteLoadState:
                {
                    _clientParams.CommandComplete.OnWriteLoadState(commandComplete, default(LoadStateParams));
                    break;
                }
                case CommandToMeter.WriteTariffSchedule:
                {
                    _clientParams.CommandComplete.OnWriteTariffSchedule(commandComplete, default(DateTime), default(WriteScheduleParams));
                    break;
                }
                case CommandToMeter.WritePushSchedule:
                {
                    _clientParams.CommandComplete.OnWritePushSchedule(commandComplete, default(DateTime), default(WriteScheduleParams));
                    break;
                }
                case CommandToMeter.WriteInstants:
                {
                    _clientParams.CommandComplete.OnWriteInstants(commandComplete, null);
                    break;
                }
                case CommandToMeter.WriteLcdParams:
                {
                    _clientParams.CommandComplete.OnWriteLcdParams(commandComplete, null);
                    break;
                }

                case CommandToMeter.SendTransparentData:
                {
                    _clientParams.CommandComplete.OnSendTransparentData(commandComplete, null);
                    break;
                }
                case CommandToMeter.SetTcpConnect:
                {
                    _clientParams.CommandComplete.OnSetTcpConnect(commandComplete, default(ConnectParams), default(ConnectState));
                    break;
                }
                case CommandToMeter.WriteFirmware:
                {
                    _clientParams.CommandComplete.OnWriteFirmware(commandComplete, default(FirmwareReceiveParams));
                    break;
                }
                case CommandToMeter.Reboot:
                {
                    _clientParams.CommandComplete.OnReboot(commandComplete);
                    break;
                }

                // No callback exists for an unknown kind, so the command is deleted and the
                // failure shows up only in the log.
                default:
                {
                    if (_log.IsTrace(TraceLevel.Error))
                    {
                        _log.LogError(String.Format("LpWanClient.OnCommandError, Unknown command, Command={0}, State={1}",
                            Utils.ValueToStr(command),
                            Utils.ValueToStr(state)
                        ));
                    }
                    break;
                }
            }

            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log("LpWanClient.OnCommandError - OK");
            }
        }

        /// <summary>
        /// Handles a fully reassembled response. The meter identity and the one-byte command number
        /// from the first package select the pending command; the kind stored with that command,
        /// not the header, chooses the handler. Each handler fires its callback and throws when the
        /// answer is not Complete. That exception is logged here and not rethrown, so the rest of
        /// the datagram is still processed.
        /// </summary>
        private void ReceiveAnswer(PackageParams firstPackage, CommandHeaderFromMeter header, byte[] command)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log(
                        "LpWanClient.ReceiveAnswer, FirstPackage={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(firstPackage),
                        Utils.ValueToStr(header),
                        Utils.DataToStr(command, true)
                    );
                }

                // The meter identity comes from the package, not from the stored command, so the
                // lookup only finds commands of the meter that actually sent the answer.
                MeterParams meterParams = new MeterParams()
                {
                    MeterType = firstPackage.MeterType,
                    SerialNumber = firstPackage.SerialNumber
                };

                CommandSettings commandSettings;
                // Only commands in WaitAnswer state are candidates. No match means the answer is
                // late because the command was already expired or deleted, is a duplicate, or
                // belongs to no stored command. In each case it is logged as unexpected and
                // dropped without a callback.
                if (!GetCommand(meterParams, firstPackage.CommandNumber, out commandSettings))
                {
                    if (_log.IsTrace(TraceLevel.Error))
                    {
                        _log.LogError(
                            String.Format("LpWanClient.ReceiveAnswer, Unexpected answer, FirstPackage={0}, Header={1}",
                                Utils.ValueToStr(firstPackage),
                                Utils.ValueToStr(header)
                            )
                        );
                    }
                    return;
                }

                // CommandState is left for the handler to fill in; each handler starts from
                // Complete and downgrades it.
                CommandCompleteParams commandComplete = new CommandCompleteParams()
                {
                    CommandId = commandSettings.CommandId,
                    MeterParams = meterParams,
                    CommandHeader = header
                };

                // Starts true, so the command is removed after any outcome, including a handler
                // exception. Only the WriteTimeStart and SetTcpConnect handlers can clear it. Both
                // assign true at their start, so if they throw the command is still deleted.
                bool deleteCommand = true;
                try
                {
                    switch (commandSettings.Command)
                    {
                        case CommandToMeter.ReadMeterPassport:
                        {
                            OnReadMeterPassport(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.ReadArchive:
                        {
                            OnReadArchive(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.ReadInstants:
                        {
                            OnReadInstantaneous(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.ReadEvents:
                        {
                            OnReadEvents(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.ReadMeterState:
                        {
                            OnReadState(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.ReadConfigs:
                        {
                            OnReadConfiguration(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.ReadLcdParams:
                        {
                            OnReadLcdParams(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.ReadTariffSchedule:
                        {
                            OnReadTariffSchedule(commandComplete, header, command);
                            break;
                        }

                        case CommandToMeter.WriteConfigs:
                        {
                            OnWriteConfiguration(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.WriteTimeStart:
                        {
                            OnWriteTimeStart(commandComplete, header, command, out deleteCommand);
                            break;
                        }
                        case CommandToMeter.WriteTimeEnd:
                        {
                            OnWriteTimeEnd(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.WriteLoadState:
                        {
                            OnWriteLoadState(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.WriteTariffSchedule:
                        {
                            OnWriteTariffSchedule(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.WritePushSchedule:
                        {
                            OnWritePushSchedule(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.WriteInstants:
                        {
                            OnWriteInstants(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.WriteLcdParams:
                        {
                            OnWriteLcdParams(commandComplete, header, command);
                            break;
                        }

                        case CommandToMeter.SendTransparentData:
                        {
                            OnSendTransparentData(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.SetTcpConnect:
                        {
                            OnSetTcpConnect(commandComplete, header, command, out deleteCommand);
                            break;
                        }
                        case CommandToMeter.WriteFirmware:
                        {
                            OnWriteFirmware(commandComplete, header, command);
                            break;
                        }
                        case CommandToMeter.Reboot:
                        {
                            OnReboot(commandComplete, header, command);
                            break;
                        }

                        // Any kind without an answer handler lands here. The finally block below
                        // still deletes the command, but no callback fires.
                        default:
                        {
                            throw new Exception(String.Format("Unknown command, Command={0}, Header={1}, Command={2}",
                                Utils.ValueToStr(commandSettings),
                                Utils.ValueToStr(header),
                                Utils.ValueToStr(command)
                            ));
                        }
                    }
                }
                finally
                {
                    // Runs even when the handler threw, so a failed answer does not leave the
                    // command waiting until it times out.
                    if (deleteCommand)
                    {
                        DeleteCommand(meterParams, commandSettings.CommandId);
                    }
                }

                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.ReceiveAnswer - OK");
                }
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReceiveAnswer");
            }
        }

        /// <summary>
        /// Decides the outcome in a fixed order: an answer of the wrong type is IncorrectAnswer, a
        /// meter error code is Error, a body that does not decode is IncorrectAnswer, and only
        /// otherwise Complete. The callback runs in every case. A state other than Complete then
        /// becomes an exception, so ReceiveAnswer logs the details. The answer handlers below
        /// follow the same pattern and differ in the expected message type and the decoded payload.
        /// </summary>
        private void OnReboot(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReboot, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;

            // The type check comes first, because decoding a body as the wrong message type would
            // give meaningless data.
            if (header.Command != CommandFromMeter.ResultReboot)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeReboot(command, out header))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnReboot(completeParams);
            // The callback has already run, so this throw only makes ReceiveAnswer log the
            // failure; the command is deleted in its finally block either way.
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnReboot, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log("LpWanClient.OnReboot - OK");
            }
        }

        /// <summary>
        /// Expects ResultWriteFirmware. receiveParams starts as an empty instance, so the callback
        /// gets that instance when the type or error check fails before decoding. After a decode
        /// attempt it gets whatever the decoder produced.
        /// </summary>
        private void OnWriteFirmware(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteFirmware, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;

            FirmwareReceiveParams receiveParams = new FirmwareReceiveParams();

            if (header.Command != CommandFromMeter.ResultWriteFirmware)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeWriteFirmware(command, out header, out receiveParams))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnWriteFirmware(completeParams, receiveParams);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnWriteFirmware, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteFirmware - OK, ReceiveParams={0}",
                    Utils.ValueToStr(receiveParams)
                );
            }
        }

        /// <summary>
        /// Reports every answer, then decides whether the command stays stored. A Complete answer
        /// with ConnectState.Init clears deleteCommand and leaves the command in WaitAnswer, so a
        /// further answer with the same command number is matched and reported again. Any other
        /// state, or a failed answer, lets ReceiveAnswer delete it. A kept command is still subject
        /// to the limits in TimeoutMeter.
        /// </summary>
        private void OnSetTcpConnect(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command, out bool deleteCommand)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnSetTcpConnect, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            deleteCommand = true;

            ConnectParams connectParams = new ConnectParams();
            ConnectState connectState = default(ConnectState);

            if (header.Command != CommandFromMeter.ResultSetTcpConnect)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeSetTcpConnect(command, out header, out connectParams, out connectState))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnSetTcpConnect(completeParams, connectParams, connectState);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnSetTcpConnect, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            // Reached only for Complete answers, since every other state has already thrown. Init
            // is the one connection state that keeps the command for a follow-up answer.
            if (connectState == ConnectState.Init)
            {
                deleteCommand = false;
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log("LpWanClient.OnSetTcpConnect - OK");
            }
        }

        /// <summary>
        /// The expected answer type is TransparentData itself rather than a Result message. answers
        /// stays null when the type or error check fails, so the callback must accept a null array.
        /// </summary>
        private void OnSendTransparentData(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnSendTransparentData, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            TransparentAnswer[] answers = null;

            if (header.Command != CommandFromMeter.TransparentData)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeTransparentData(command, out header, out answers))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnSendTransparentData(completeParams, answers);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnSendTransparentData, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnSendTransparentData - OK, Answers={0}",
                    Utils.ValueToStr(answers)
                );
            }
        }

        /// <summary>
        /// lcdValues starts as an empty array, not null, so the callback receives an empty array
        /// when the answer fails the type or error check.
        /// </summary>
        private void OnWriteLcdParams(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteLcdParams, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            LcdValueParams[] lcdValues = new LcdValueParams[0];

            if (header.Command != CommandFromMeter.ResultWriteLcdParams)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeWriteLcdParams(command, out header, out lcdValues))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnWriteLcdParams(completeParams, lcdValues);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnWriteLcdParams, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log("LpWanClient.OnWriteLcdParams - OK");
            }
        }

        /// <summary>
        /// Expects ResultWriteInstants and reports the value types from the answer. Like
        /// OnWriteLcdParams it starts from an empty array, so early failures pass an empty list
        /// rather than null.
        /// </summary>
        private void OnWriteInstants(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteInstants, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            Mercury.LpWan.Protocol.ValueType[] valueTypes = new Mercury.LpWan.Protocol.ValueType[0];

            if (header.Command != CommandFromMeter.ResultWriteInstants)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeWriteInstants(command, out header, out valueTypes))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnWriteInstants(completeParams, valueTypes);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnWriteInstants, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log("LpWanClient.OnWriteInstants - OK");
            }
        }

        /// <summary>
        /// The callback receives the start time and schedule result decoded from the answer. When
        /// the type or error check fails first, they are the default DateTime and the default
        /// WriteScheduleParams.
        /// </summary>
        private void OnWritePushSchedule(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWritePushSchedule, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            DateTime startTime = new DateTime();
            WriteScheduleParams pushSchedule = default(WriteScheduleParams);

            if (header.Command != CommandFromMeter.ResultWritePushSchedule)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeWritePushSchedule(command, out header, out startTime, out pushSchedule))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnWritePushSchedule(completeParams, startTime, pushSchedule);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnWritePushSchedule, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWritePushSchedule - OK, StartTime={0}, PushSchedule={1}",
                    Utils.ValueToStr(startTime),
                    Utils.ValueToStr(pushSchedule)
                );
            }
        }

        /// <summary>
        /// Mirrors OnWritePushSchedule, with ResultWriteTariffSchedule as the expected type.
        /// </summary>
        private void OnWriteTariffSchedule(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteTariffSchedule, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            DateTime startTime = new DateTime();
            WriteScheduleParams tariffSchedule = default(WriteScheduleParams);

            if (header.Command != CommandFromMeter.ResultWriteTariffSchedule)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeWriteTariffSchedule(command, out header, out startTime, out tariffSchedule))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnWriteTariffSchedule(completeParams, startTime, tariffSchedule);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnWriteTariffSchedule, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteTariffSchedule - OK, StartTime={0}, TariffSchedule={1}",
                    Utils.ValueToStr(startTime),
                    Utils.ValueToStr(tariffSchedule)
                );
            }
        }

        /// <summary>
        /// Expects ResultWriteLoadState and passes the decoded LoadStateParams on; the default
        /// value is passed when the checks fail before decoding.
        /// </summary>
        private void OnWriteLoadState(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteLoadState, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            LoadStateParams loadState = default(LoadStateParams);

            if (header.Command != CommandFromMeter.ResultWriteLoadState)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeWriteLoadState(command, out header, out loadState))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnWriteLoadState(completeParams, loadState);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnWriteLoadState, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteLoadState - OK, LoadState={0}",
                    Utils.ValueToStr(loadState)
                );
            }
        }

        /// <summary>
        /// Handles the second step of a clock write, which runs under the command id of the first
        /// step. Its success or failure is the single OnWriteTime result the caller receives for
        /// the whole WriteTime call.
        /// </summary>
        private void OnWriteTimeEnd(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteTimeEnd, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            WriteTimeResultParams resultParams = default(WriteTimeResultParams);

            if (header.Command != CommandFromMeter.ResultWriteTimeEnd)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeWriteTimeEnd(command, out header, out resultParams))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnWriteTime(completeParams, resultParams);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnWriteTimeEnd, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteTimeEnd - OK, ResultParams={0}",
                    Utils.ValueToStr(resultParams)
                );
            }
        }

        /// <summary>
        /// Handles the first step of a clock write. A failed answer is reported through OnWriteTime
        /// with a default result and then thrown, so ReceiveAnswer deletes the command. A good
        /// answer does not reach the caller; instead the WriteTimeEnd step is queued, and
        /// OnWriteTimeEnd handles its answer.
        /// </summary>
        private void OnWriteTimeStart(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command, out bool deleteCommand)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteTimeStart, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            deleteCommand = true;
            completeParams.CommandState = CommandState.Complete;
            WriteTimeParams timeParams = default(WriteTimeParams);

            if (header.Command != CommandFromMeter.ResultWriteTimeStart)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeWriteTimeStart(command, out header, out timeParams))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            if (completeParams.CommandState != CommandState.Complete)
            {
                // The callback is called here only on failure, because on success the caller's
                // result comes from the second step.
                _clientParams.CommandComplete.OnWriteTime(completeParams, default(WriteTimeResultParams));
                throw new Exception(
                    String.Format("pWanClient.OnWriteTimeStart, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            CmndParams cmndParams;
            string writePassword;
            // The options and password come from SetWriteParams in WriteTime. When the meter has
            // no receive entry the step cannot go on; the throw leaves deleteCommand true, so the
            // start command is removed.
            if (!GetWriteParams(completeParams.MeterParams, out cmndParams, out writePassword))
            {
                throw new Exception(
                    String.Format("pWanClient.OnWriteTimeStart, GetWriteParams - Fail, CompleteParams={0}",
                        Utils.ValueToStr(completeParams)
                    )
                );
            }

            CommandToMeter cmndToMeter = CommandToMeter.WriteTimeEnd;
            // The time sent is taken now, when the first answer is processed, not when WriteTime
            // was called.
            byte[] nextCommand = _protocol.CommandWriteTimeEnd(writePassword, DateTime.UtcNow);

            // The old command is removed before the new one is added because both use the same
            // command id. Deleting afterwards by that id would remove the step just queued.
            DeleteCommand(completeParams.MeterParams, completeParams.CommandId);

            int commandId;
            // Reusing the id keeps the caller's commandId valid for the second step, and since
            // CommandNumber is derived from the id the meter sees the same one-byte number.
            // ReceivePackage has just restarted this meter's receive timer, so the send attempt
            // inside AddCommand normally goes out at once.
            AddCommand(cmndParams, cmndToMeter, nextCommand, completeParams.CommandId, false, out commandId);

            // Stops the finally block in ReceiveAnswer from deleting by this id, which now names
            // the WriteTimeEnd command.
            deleteCommand = false;
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteTimeStart - OK, TimeParams={0}",
                    Utils.ValueToStr(timeParams)
                );
            }
        }

        /// <summary>
        /// Expects ResultWriteConfigs. configTypes stays null unless decoding was reached.
        /// </summary>
        private void OnWriteConfiguration(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteConfiguration, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            ConfigType[] configTypes = null;

            if (header.Command != CommandFromMeter.ResultWriteConfigs)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeWriteConfiguration(command, out header, out configTypes))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnWriteConfiguration(completeParams, configTypes);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnWriteConfiguration, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnWriteConfiguration - OK, ConfigTypes={0}",
                    Utils.ValueToStr(configTypes)
                );
            }
        }

        /// <summary>
        /// Read answers use the plain data message types, TariffSchedule here, rather than Result
        /// messages. The callback gets the default ScheduleParams&lt;byte&gt; when a check fails
        /// before decoding.
        /// </summary>
        private void OnReadTariffSchedule(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadTariffSchedule, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            ScheduleParams<byte> tariffSchedule = default(ScheduleParams<byte>);

            if (header.Command != CommandFromMeter.TariffSchedule)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeTariffSchedule(command, out header, out tariffSchedule))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnReadTariffSchedule(completeParams, tariffSchedule);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnReadTariffSchedule, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadTariffSchedule - OK, TariffSchedule={0}",
                    Utils.ValueToStr(tariffSchedule)
                );
            }
        }

        /// <summary>
        /// Expects an LcdParams message; a default LcdParams is passed when the type or error check
        /// fails first.
        /// </summary>
        private void OnReadLcdParams(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadLcdParams, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            LcdParams lcdParams = default(LcdParams);

            if (header.Command != CommandFromMeter.LcdParams)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeLcdParams(command, out header, out lcdParams))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnReadLcdParams(completeParams, lcdParams);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnReadLcdParams, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadLcdParams - OK, LcdParams={0}",
                    Utils.ValueToStr(lcdParams)
                );
            }
        }

        /// <summary>
        /// Expects a Configs message. Both ReadConfiguration and ReadAllConfiguration end here, and
        /// configParams is null on an early failure.
        /// </summary>
        private void OnReadConfiguration(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadConfiguration, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            ConfigParams[] configParams = null;

            if (header.Command != CommandFromMeter.Configs)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeConfiguration(command, out header, out configParams))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnReadConfiguration(completeParams, configParams);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnReadConfiguration, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadConfiguration - OK, ConfigParams={0}",
                    Utils.ValueToStr(configParams)
                );
            }
        }

        /// <summary>
        /// Expects an Events message, the same type a meter can also push unasked. Here it is an
        /// answer, because its first package carried the Response flag and matched a pending
        /// ReadEvents command.
        /// </summary>
        private void OnReadEvents(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadEvents, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            EventsParams events = null;

            if (header.Command != CommandFromMeter.Events)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeEvents(command, out header, out events))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnReadEvents(completeParams, events);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnReadEvents, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadEvents - OK, EventsParams={0}",
                    Utils.ValueToStr(events)
                );
            }
        }

        /// <summary>
        /// Serves both ReadInstantaneous and ReadAllInstantaneous and expects an Instants message;
        /// instantValues is null on an early failure.
        /// </summary>
        private void OnReadInstantaneous(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadInstantaneous, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            InstantaneousValue[] instantValues = null;

            if (header.Command != CommandFromMeter.Instants)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeInstantaneous(command, out header, out instantValues))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnReadInstantaneous(completeParams, instantValues);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnReadInstantaneous, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadInstantaneous - OK, InstantValues={0}",
                    Utils.ValueToStr(instantValues)
                );
            }
        }

        /// <summary>
        /// archiveNumber starts at 0 and archiveValues at null; those are what the callback gets
        /// when the type or error check fails. On success both come from the decoded body.
        /// </summary>
        private void OnReadArchive(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadArchive, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;

            byte archiveNumber = 0;
            ArchiveValue[] archiveValues = null;

            if (header.Command != CommandFromMeter.Archive)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeArchive(command, out header, out archiveNumber, out archiveValues))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnReadArchive(completeParams, archiveNumber, archiveValues);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnReadArchive, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadArchive - OK, ArchiveNumber={0}, ArchiveValues={1}",
                    archiveNumber,
                    Utils.ValueToStr(archiveValues)
                );
            }
        }

        /// <summary>
        /// Expects a MeterPassport message; a default MeterPassport is passed when a check fails
        /// before decoding.
        /// </summary>
        private void OnReadMeterPassport(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadMeterPassport, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            MeterPassport meterPassport = default(MeterPassport);

            if (header.Command != CommandFromMeter.MeterPassport)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeMeterPassport(command, out header, out meterPassport))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnReadMeterPassport(completeParams, meterPassport);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnReadMeterPassport, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadMeterPassport - OK, Passport={0}",
                    Utils.ValueToStr(meterPassport)
                );
            }
        }

        /// <summary>
        /// Answer handler for ReadMeterState; its log lines use the name OnReadMeterState. It
        /// expects a MeterState message.
        /// </summary>
        private void OnReadState(CommandCompleteParams completeParams, CommandHeaderFromMeter header, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadMeterState, CompleteParams={0}, Header={1}, Command={2}",
                    Utils.ValueToStr(completeParams),
                    Utils.ValueToStr(header),
                    Utils.ValueToStr(command)
                );
            }

            completeParams.CommandState = CommandState.Complete;
            MeterStateParams meterState = default(MeterStateParams);

            if (header.Command != CommandFromMeter.MeterState)
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }
            else if (header.ErrorCode != ErrorCode.NoError)
            {
                completeParams.CommandState = CommandState.Error;
            }
            else if (!_protocol.DecodeMeterState(command, out header, out meterState))
            {
                completeParams.CommandState = CommandState.IncorrectAnswer;
            }

            _clientParams.CommandComplete.OnReadMeterState(completeParams, meterState);
            if (completeParams.CommandState != CommandState.Complete)
            {
                throw new Exception(
                    String.Format("pWanClient.OnReadMeterState, Answer error, CompleteParams={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(completeParams),
                        Utils.ValueToStr(header),
                        Utils.ValueToStr(command)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnReadMeterState - OK, MeterState={0}",
                    Utils.ValueToStr(meterState)
                );
            }
        }

        /// <summary>
        /// Turns one encoded command into the wire form stored with a command. The protocol object
        /// splits it into packages no larger than MaxPackageSize, each tagged with the meter
        /// identity, command number and package number. The helper then packs that list into a
        /// single byte array. SendCommand and SendAcknowledgment unpack it with DataToPackages and
        /// send each package as its own datagram.
        /// </summary>
        private byte[] CreatePackages(CmndParams cmndParams, byte commandNumber, byte packageNumber, bool acknowledgment, byte[] command)
        {
            CommandParams commandParams = new CommandParams()
            {
                MeterType = cmndParams.MeterParams.MeterType,
                SerialNumber = cmndParams.MeterParams.SerialNumber,
                CommandNumber = commandNumber,
                PackageNumber = packageNumber,
                Compressed = cmndParams.Compress,
                Encrypted = cmndParams.Encrypt,
                Acknowledgment = acknowledgment,
                PasswordEncrypt = String.Empty,
                MaxPackageSize = _clientParams.MaxPackageSize
            };

            // The meter password is looked up only for encrypted traffic, so plain commands work
            // for meters with no stored password. GetMeterPassword throws when an encrypted
            // command targets such a meter.
            if (cmndParams.Encrypt)
            {
                commandParams.PasswordEncrypt = GetMeterPassword(cmndParams.MeterParams);
            }

            var packages = _protocol.CreatePackages(commandParams, command);
            byte[] result;
            // Packing into one array lets the whole command be stored in the database as a single
            // value.
            LpWanClientHelper.PackagesToData(packages, out result);
            return result;
        }

        /// <summary>
        /// Shorthand for a fresh id and an expected answer. Every command method uses it except the
        /// no-answer firmware path and the second clock-write step.
        /// </summary>
        private void AddCommand(CmndParams cmndParams, CommandToMeter cmndToMeter, byte[] command, out int commandId)
        {
            AddCommand(cmndParams, cmndToMeter, command, null, false, out commandId);
        }

        /// <summary>
        /// Stores a command in WaitMeter state with its creation time, which starts the
        /// CommandTimeout clock in TimeoutMeter. It then tries to send everything pending for the
        /// meter, not only the new command.
        /// </summary>
        private void AddCommand(CmndParams cmndParams, CommandToMeter cmndToMeter, byte[] command, int? setCommandId, bool noAnswer, out int commandId)
        {
            CommandSettings commandSettings;
            // An id given by the caller wins; otherwise the database counter for this meter
            // supplies the next id.
            commandId = setCommandId ?? GetCommandId(cmndParams.MeterParams);
            commandSettings = new CommandSettings()
            {
                CommandId = commandId,
                CommandState = CommandState.WaitMeter,
                CreateTime = DateTime.UtcNow,
                Command = cmndToMeter,
                CommandNumber = (byte)commandId,
                NoAnswer = noAnswer
            };
            // Outgoing commands use package number 0 and no acknowledgment flag; acknowledgments
            // built by SendAcknowledgment set the flag instead.
            commandSettings.Packages = CreatePackages(cmndParams, commandSettings.CommandNumber, 0, false, command);

            AddCommand(cmndParams.MeterParams, commandSettings);

            SendCommands(cmndParams.MeterParams);
        }

        /// <summary>
        /// Creates the per-meter receive entry when it is missing, so the saved values are kept
        /// even before the meter's first package arrives. The entry is shared with ReceivePackage
        /// and guarded by _lockReceive.
        /// </summary>
        private void SetWriteParams(CmndParams cmndParams, string writePassword)
        {
            string meterKey = LpWanClientHelper.GetMeterKey(cmndParams.MeterParams);
            lock (_lockReceive)
            {
                if (!_receiveData.ContainsKey(meterKey))
                {
                    _receiveData[meterKey] = new ReceiveMeterParams();
                }

                _receiveData[meterKey].WriteCmndParams = cmndParams;
                _receiveData[meterKey].WritePassword = writePassword;
            }
        }

        /// <summary>
        /// Returns true whenever the meter has a receive entry, together with the last values saved
        /// in it. False leaves default options and an empty password.
        /// </summary>
        private bool GetWriteParams(MeterParams meterParams, out CmndParams cmndParams, out string writePassword)
        {
            bool result = false;
            cmndParams = default(CmndParams);
            writePassword = String.Empty;

            string meterKey = LpWanClientHelper.GetMeterKey(meterParams);
            lock (_lockReceive)
            {
                if (_receiveData.ContainsKey(meterKey))
                {
                    cmndParams = _receiveData[meterKey].WriteCmndParams;
                    writePassword = _receiveData[meterKey].WritePassword;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Sends only while the meter counts as reachable. That needs a receive entry, a running
        /// receive timer and less than NTP_INTERVAL (1000) milliseconds since the meter's last
        /// package. Example: a package 400 ms ago sends to the endpoint that package came from; one
        /// 1500 ms ago sends nothing, and the command waits until ReceiveData sees the meter's next
        /// datagram.
        /// </summary>
        private void SendCommands(MeterParams meterParams)
        {
            string meterKey = LpWanClientHelper.GetMeterKey(meterParams);
            IPEndPoint remoteEndPoint;
            lock (_lockReceive)
            {
                if (!_receiveData.ContainsKey(meterKey))
                {
                    return;
                }
                if (!_receiveData[meterKey].ReceiveTimer.IsRunning)
                {
                    return;
                }
                if (_receiveData[meterKey].ReceiveTimer.ElapsedMilliseconds >= NTP_INTERVAL)
                {
                    return;
                }

                // The endpoint is copied under the lock and the sending happens outside it, so
                // slow sends do not block receive processing for other meters.
                remoteEndPoint = _receiveData[meterKey].RemoteEndPoint;
            }

            if (remoteEndPoint != null)
            {
                SendCommands(meterParams, remoteEndPoint);
            }
        }

        /// <summary>
        /// Walks the meter's stored commands in the order the database returns them and sends each
        /// one still in WaitMeter. Commands already in WaitAnswer and commands just sent both count
        /// toward ANSWER_MAX, and the walk stops once 200 are counted. Example: with 199 waiting
        /// and three in WaitMeter, one more is sent and two stay queued. An exception from one send
        /// ends the pass and is logged; the remaining commands wait for the next trigger.
        /// </summary>
        private void SendCommands(MeterParams meterParams, IPEndPoint remoteEndPoint)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log(
                        "LpWanClient.SendCommands, MeterParams={0}, RemoteEndPoint={1}",
                        Utils.ValueToStr(meterParams),
                        remoteEndPoint
                    );
                }

                IReadOnlyList<CommandSettings> commands;
                GetCommands(meterParams, out commands);
                if (commands == null)
                {
                    return; // Stop sending
                }

                int countWaitAnswer = 0;
                foreach (CommandSettings command in commands)
                {
                    // The check comes before each command, so the walk can stop in the middle of
                    // the list.
                    if (countWaitAnswer >= ANSWER_MAX)
                    {
                        break; // Stop sending
                    }

                    // Commands in any other state, such as one being failed at the same time, are
                    // neither sent nor counted.
                    if (command.CommandState == CommandState.WaitAnswer)
                    {
                        countWaitAnswer++;
                    }
                    else if (command.CommandState == CommandState.WaitMeter)
                    {
                        // SendCommand changes the stored state, but this loop works on the list
                        // read above, so each command is visited once per pass.
                        SendCommand(meterParams, command, remoteEndPoint);
                        countWaitAnswer++;
                    }
                }

                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log(
                        "LpWanClient.SendCommands - OK"
                    );
                }
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.SendCommands");
            }
        }

        /// <summary>
        /// Unpacks the stored wire form and sends each package to the endpoint. A command sent
        /// without needing an answer is deleted at once. Any other is moved to WaitAnswer with the
        /// current time, which starts the AnswerTimeout clock.
        /// </summary>
        private void SendCommand(MeterParams meterParams, CommandSettings command, IPEndPoint remoteEndPoint)
        {
            List<byte[]> packages;
            // If unpacking fails, the command is failed with Error, which deletes it, and the
            // exception ends the current SendCommands pass.
            if (!LpWanClientHelper.DataToPackages(command.Packages, out packages))
            {
                OnCommandError(meterParams, command, CommandState.Error);
                throw new Exception(
                    String.Format("LpWanClient.SendCommand, DataToPackages - Fail, Command={0}, RemoteEndPoint={1}",
                        Utils.ValueToStr(command),
                        remoteEndPoint
                    )
                );
            }

            // A failing package send throws out of this loop after SendData has already failed the
            // command with ChannelError, so the state change below is skipped.
            if (packages != null)
            {
                foreach (byte[] package in packages)
                {
                    SendData(meterParams, command, remoteEndPoint, package);
                }
            }

            if (command.NoAnswer)
            {
                DeleteCommand(meterParams, command.CommandId);
                return;
            }

            SetCommandState(meterParams, command.CommandId, CommandState.WaitAnswer, DateTime.UtcNow);
        }

        /// <summary>
        /// Answers a package that asked for acknowledgment with a package that has no command body.
        /// It carries the same command and package numbers and the same compressed and encrypted
        /// options, so an encrypted acknowledgment needs the meter password. Failures are logged
        /// and swallowed, so ReceivePackage still goes on to reassemble the package.
        /// </summary>
        private void SendAcknowledgment(PackageParams packageParams, IPEndPoint remoteEndPoint)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log(
                        "LpWanClient.SendAcknowledgment, PackageParams=({0}), RemoteEndPoint={1}",
                        Utils.ValueToStr(packageParams),
                        remoteEndPoint
                    );
                }

                CmndParams cmndParams = new CmndParams
                {
                    MeterParams = new MeterParams()
                    {
                        MeterType = packageParams.MeterType,
                        SerialNumber = packageParams.SerialNumber
                    },
                    Compress = ((packageParams.PackageOptions & PackageOptions.Compressed) != 0),
                    Encrypt = ((packageParams.PackageOptions & PackageOptions.Encrypted) != 0)
                };

                List<byte[]> packages;
                // A null command body produces an acknowledgment-only package from the protocol
                // object.
                if (!LpWanClientHelper.DataToPackages(CreatePackages(cmndParams, packageParams.CommandNumber, packageParams.PackageNumber, true, null), out packages))
                {
                    throw new Exception(
                        String.Format("LpWanClient.SendAcknowledgment, DataToPackages - Fail, PackageParams={0}, RemoteEndPoint={1}",
                            Utils.ValueToStr(packageParams),
                            remoteEndPoint
                        )
                    );
                }
                if (packages != null)
                {
                    foreach (byte[] package in packages)
                    {
                        // Null is passed as the command so that a failed send is not reported as a
                        // command error.
                        SendData(cmndParams.MeterParams, null, remoteEndPoint, package);
                    }
                }

                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.SendAcknowledgment - OK");
                }
            }
            catch (Exception ex)
            {
                _log.LogException(ex,
                    String.Format("LpWanClient.SendAcknowledgment, PackageParams=({0}), RemoteEndPoint={1}",
                        Utils.ValueToStr(packageParams),
                        remoteEndPoint
                    )
                );
            }
        }

        /// <summary>
        /// Sends one datagram and treats a short send count as failure. On failure it logs the
        /// data, fails the given command with ChannelError when there is one, and rethrows.
        /// </summary>
        private void SendData(MeterParams meterParams, CommandSettings command, IPEndPoint remoteEndPoint, byte[] data)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log(
                        "LpWanClient.SendData, MeterParams={0}, Command=({1}), RemoteEndPoint={2}, Data={3}",
                        Utils.ValueToStr(meterParams),
                        Utils.ValueToStr(command),
                        remoteEndPoint,
                        Utils.DataToStr(data, true)
                    );
                }

                // Uses the current socket field, so data goes out from the same port the client
                // listens on.
                int sentCount = _udpClient.Send(data, Utils.Length(data), remoteEndPoint);
                if (sentCount != Utils.Length(data))
                {
                    throw new Exception(
                        String.Format("Send - Fail, CountSent={0}",
                            sentCount
                        )
                    );
                }
                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.SendData - OK");
                }
            }
            catch (Exception ex)
            {
                _log.LogException(ex, String.Format("LpWanClient.SendData, MeterParams={0}, Command=({1}), RemoteEndPoint={2}, Data={3}",
                        Utils.ValueToStr(meterParams),
                        Utils.ValueToStr(command),
                        remoteEndPoint,
                        Utils.DataToStr(data, true)
                    )
                );

                if (command != null)
                {
                    OnCommandError(meterParams, command, CommandState.ChannelError);
                }
                throw;
            }
        }

        /// <summary>
        /// Opens the socket on first use, so callers need not call Open before issuing commands.
        /// Throws when opening fails, so the calling command method returns false.
        /// </summary>
        private void InitServer()
        {
            if (IsOpen())
                return;

            if (!Open())
                throw new Exception("LpWanClient.InitServer, Server is not running");
        }

        /// <summary>
        /// Completes one asynchronous receive, hands the datagram to a separate task and arms the
        /// next receive, so slow processing does not delay reading. An ObjectDisposedException
        /// means the socket was closed and ends the loop quietly. Any other error reopens the
        /// socket, but only if the failing socket is still the current one, so a late callback of
        /// an old socket cannot replace a newer one.
        /// </summary>
        private void ReceiveCallback(IAsyncResult asyncResult)
        {
            // This may no longer be the current _udpClient if Open has replaced it since the
            // receive was armed.
            UdpClient client = (UdpClient)asyncResult.AsyncState;
            try
            {
                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.ReceiveCallback");
                }

                // After Close the loop stops here, without calling EndReceive or re-arming.
                if (!IsOpen())
                {
                    if (_log.IsTrace(TraceLevel.Verbose))
                    {
                        _log.Log("LpWanClient.ReceiveCallback - False, UDP server is closed");
                    }
                    return;
                }

                // The starting endpoint is only a placeholder; EndReceive replaces it with the
                // sender's address. That address later decides where acknowledgments and commands
                // for this meter are sent.
                ReceiveData receiveData = new ReceiveData()
                {
                    RemoteEndPoint = _endPoint
                };
                receiveData.Data = client.EndReceive(asyncResult, ref receiveData.RemoteEndPoint);

                // Re-arming happens only after a successful receive. If anything above throws,
                // re-arming is skipped and the catch below reopens the socket instead.
                Task.Factory.StartNew(ReceiveData, receiveData);
                client.BeginReceive(ReceiveCallback, client);

                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.ReceiveCallback - OK, RemoteEndPoint={0}, Data={1}",
                        receiveData.RemoteEndPoint,
                        Utils.DataToStr(receiveData.Data, true)
                    );
                }
            }
            catch (ObjectDisposedException ex)
            {
                // Если соединение закрывается
                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.LogException(ex, "LpWanClient.ReceiveCallback, Object disposed");
                }
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReceiveCallback");
                bool current;
                // Compares under the same lock Open and Close use, so the check sees the socket
                // that is current at that moment.
                lock (_lock)
                {
                    current = (_udpClient == client);
                }
                if (current)
                {
                    // Open closes the failing socket and starts a fresh receive loop. If Open
                    // fails it logs the error, and the client stays closed until InitServer opens
                    // it again.
                    Open();
                }
            }
        }

        /// <summary>
        /// A datagram may hold several packages back to back, with no length known in advance. The
        /// loop grows a candidate length one byte at a time from the current offset until the
        /// protocol accepts a package, processes it, and restarts after it. Example: 30 bytes
        /// holding packages of 12 and 18 bytes decode at length 12 from offset 0 and at length 18
        /// from offset 12. Trailing bytes that never decode are ignored; only a datagram with no
        /// decodable package at all is reported as a failure.
        /// </summary>
        private void ReceiveData(object state)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.ReceiveData, State={0}", Utils.ValueToStr(state));
                }

                ReceiveData receiveData = (ReceiveData)state;

                int packageOffset = 0;
                int packageLength = 0;
                bool packageDecode = false;

                // Each pass first lengthens the candidate, so the final pass tries exactly the
                // bytes up to the end of the datagram.
                while (packageOffset + packageLength < Utils.Length(receiveData.Data))
                {
                    packageLength++;

                    PackageParams packageParams;
                    if (((ProtocolBase)_protocol).DecodePackage(receiveData.Data, packageOffset, packageLength, out packageParams))
                    {
                        packageDecode = true;

                        // Resetting the length to 0 makes the next pass try one byte at the new
                        // offset.
                        packageOffset += packageLength;
                        packageLength = 0;

                        // Each package is processed as soon as it is found. An exception from it
                        // ends processing of the rest of this datagram.
                        ReceivePackage(packageParams, receiveData.RemoteEndPoint);

                        MeterParams meterParams = new MeterParams()
                        {
                            MeterType = packageParams.MeterType,
                            SerialNumber = packageParams.SerialNumber
                        };

                        // The meter has just sent from this endpoint, so its pending commands go
                        // straight there, without the NTP_INTERVAL check in the one-argument
                        // SendCommands.
                        SendCommands(meterParams, receiveData.RemoteEndPoint);
                    }
                }

                if (!packageDecode)
                {
                    throw new Exception(
                        String.Format("DecodePackage - Fail, RemoteEndPoint={0}, Data={1}",
                            receiveData.RemoteEndPoint,
                            Utils.DataToStr(receiveData.Data, true)
                        )
                    );
                }

                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.ReceiveData - OK");
                }
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReceiveData");
            }
        }

        /// <summary>
        /// Feeds one package into the per-meter reassembly buffer. When a whole command can be
        /// decoded, it routes that command as an answer or a push. Packages marked as going to a
        /// meter are rejected, and the password is fetched before the lock is taken, so that
        /// database call stays outside it.
        /// </summary>
        private void ReceivePackage(PackageParams packageParams, IPEndPoint remoteEndPoint)
        {
            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                        "LpWanClient.ReceivePackage, PackageParams={0}",
                        Utils.ValueToStr(packageParams)
                    );
            }

            if ((packageParams.PackageOptions & PackageOptions.PacketToMeter) != 0)
            {
                throw new Exception(
                    String.Format("Invalid package direction, PackageParams={0}, RemoteEndPoint={1}", 
                        Utils.ValueToStr(packageParams), 
                        remoteEndPoint
                    )
                );
            }

            // Acknowledging first means every package that asks for it is confirmed, even if it
            // never completes a command.
            if ((packageParams.PackageOptions & PackageOptions.Acknowledgment) != 0)
            {
                SendAcknowledgment(packageParams, remoteEndPoint);
            }

            string meterKey = LpWanClientHelper.GetMeterKey(new MeterParams()
            {
                MeterType = packageParams.MeterType,
                SerialNumber = packageParams.SerialNumber
            });

            // Empty for unencrypted packages. For an encrypted package from a meter with no stored
            // password it throws, and the package is dropped before it is buffered.
            string meterPassword = GetMeterPassword(packageParams);

            bool decodeCommand = false;
            PackageParams firstPackage;
            CommandHeaderFromMeter header = default(CommandHeaderFromMeter);
            byte[] command;
            lock (_lockReceive)
            {
                if (!_receiveData.ContainsKey(meterKey))
                {
                    _receiveData[meterKey] = new ReceiveMeterParams();
                }

                // Every package restarts the receive timer and records the endpoint; this is what
                // opens the NTP_INTERVAL window used by the one-argument SendCommands.
                _receiveData[meterKey].ReceivePackages.Add(packageParams);
                _receiveData[meterKey].ReceiveTimer.Restart();
                _receiveData[meterKey].RemoteEndPoint = remoteEndPoint;

                // DecodeCommand looks across all buffered packages of this meter. On success, the
                // packages of that command number are removed so they are not reused for a later
                // command.
                if (_protocol.DecodeCommand(_receiveData[meterKey].ReceivePackages, meterPassword, out firstPackage, out command))
                {
                    DeletePackages(firstPackage, _receiveData[meterKey].ReceivePackages);
                    // A complete command whose header does not decode throws here; its packages
                    // have already been removed, so the command is dropped.
                    if (!_protocol.DecodeHeader(command, out header))
                    {
                        throw new Exception(
                            String.Format("FirstPackage={0}, Command={1}",
                                Utils.ValueToStr(firstPackage),
                                Utils.DataToStr(command, true)
                            )
                        );
                    }
                    decodeCommand = true;
                }
                // Runs after every package, decoded or not, and caps the buffer at 200 so
                // incomplete commands cannot grow it without limit.
                CompressPackages(_receiveData[meterKey].ReceivePackages);
            }

            // Routing happens outside the lock, so application callbacks do not hold up other
            // receive tasks waiting on _lockReceive.
            if (decodeCommand)
            {
                // The Response option marks answers to commands this client sent; anything without
                // it is treated as data the meter pushed on its own.
                if ((firstPackage.PackageOptions & PackageOptions.Response) != 0)
                {
                    ReceiveAnswer(firstPackage, header, command);
                }
                else
                {
                    ReceivePush(firstPackage, header, command);
                }
            }

            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log("LpWanClient.ReceivePackage - OK");
            }
        }

        /// <summary>
        /// Handles data the meter sent without a request and delivers it through the ReceiveData
        /// callbacks rather than CommandComplete. Only meter state, passport, archive, instants and
        /// events are accepted; any other message type is logged as unknown. No pending command is
        /// looked up or changed.
        /// </summary>
        private void ReceivePush(PackageParams firstPackage, CommandHeaderFromMeter header, byte[] command)
        {
            try
            {
                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log(
                        "LpWanClient.ReceivePush, FirstPackage={0}, Header={1}, Command={2}",
                        Utils.ValueToStr(firstPackage),
                        Utils.ValueToStr(header),
                        Utils.DataToStr(command, true)
                    );
                }

                // Push callbacks get the header as received, so they can see the meter's error
                // code themselves.
                ReceiveCommandParams commandParams = new ReceiveCommandParams()
                {
                    MeterParams = new MeterParams()
                    {
                        MeterType = firstPackage.MeterType,
                        SerialNumber = firstPackage.SerialNumber
                    },
                    CommandHeader = header
                };

                switch (header.Command)
                {
                    case CommandFromMeter.MeterState:
                    {
                        OnMeterState(commandParams, command);
                        break;
                    }
                    case CommandFromMeter.MeterPassport:
                    {
                        OnMeterPassport(commandParams, command);
                        break;
                    }
                    case CommandFromMeter.Archive:
                    {
                        OnArchive(commandParams, command);
                        break;
                    }
                    case CommandFromMeter.Instants:
                    {
                        OnInstants(commandParams, command);
                        break;
                    }
                    case CommandFromMeter.Events:
                    {
                        OnEvents(commandParams, command);
                        break;
                    }

                    default:
                    {
                        throw new Exception(
                            String.Format("Unknown command received, FirstPackage={0}, Header={1}, Command={2}",
                                Utils.ValueToStr(firstPackage),
                                Utils.ValueToStr(header),
                                Utils.DataToStr(command, true)
                            )
                        );
                    }
                }

                if (_log.IsTrace(TraceLevel.Verbose))
                {
                    _log.Log("LpWanClient.ReceivePush - OK");
                }
            }
            catch (Exception ex)
            {
                _log.LogException(ex, "LpWanClient.ReceivePush");
            }
        }

        /// <summary>
        /// Decodes only when the header reports no error. With an error code the callback still
        /// runs, with null events, and a warning is logged afterwards. A decode failure on an
        /// error-free header throws before any callback.
        /// </summary>
        private void OnEvents(ReceiveCommandParams commandParams, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnEvents, CommandParams={0}, Command={1}",
                    Utils.ValueToStr(commandParams),
                    Utils.ValueToStr(command)
                );
            }

            EventsParams events = null;
            CommandHeaderFromMeter header;

            if (commandParams.CommandHeader.ErrorCode == ErrorCode.NoError && !_protocol.DecodeEvents(command, out header, out events))
            {
                throw new Exception(
                    String.Format("LpWanClient.OnEvents, DecodeEvents - Fail, CommandParams={0}, Command={1}",
                        Utils.ValueToStr(commandParams),
                        Utils.DataToStr(command, true)
                    )
                );
            }

            // Called for error-coded pushes too, so the application sees every push and can read
            // the error from CommandHeader.
            _clientParams.ReceiveData.OnEvents(commandParams, events);

            if (commandParams.CommandHeader.ErrorCode != ErrorCode.NoError)
            {
                if (_log.IsTrace(TraceLevel.Warning))
                {
                    _log.LogWarning(
                        "LpWanClient.OnEvents - False, Receive error, CommandParams={0}",
                        Utils.ValueToStr(commandParams)
                    );
                }
                return;
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnEvents - OK, EventsParams={0}",
                    Utils.ValueToStr(events)
                );
            }
        }

        /// <summary>
        /// Same error handling as OnEvents: the callback gets null values when the header carries
        /// an error code.
        /// </summary>
        private void OnInstants(ReceiveCommandParams commandParams, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnInstants, CommandParams={0}, Command={1}",
                    Utils.ValueToStr(commandParams),
                    Utils.ValueToStr(command)
                );
            }

            InstantaneousValue[] instantValues = null;
            CommandHeaderFromMeter header;

            if (commandParams.CommandHeader.ErrorCode == ErrorCode.NoError && !_protocol.DecodeInstantaneous(command, out header, out instantValues))
            {
                throw new Exception(
                    String.Format("LpWanClient.OnInstants. DecodeInstantaneous - Fail, CommandParams={0}, Command={1}",
                        Utils.ValueToStr(commandParams),
                        Utils.DataToStr(command, true)
                    )
                );
            }

            _clientParams.ReceiveData.OnInstants(commandParams, instantValues);

            if (commandParams.CommandHeader.ErrorCode != ErrorCode.NoError)
            {
                if (_log.IsTrace(TraceLevel.Warning))
                {
                    _log.LogWarning(
                        "LpWanClient.OnInstants - False, Receive error, CommandParams={0}",
                        Utils.ValueToStr(commandParams)
                    );
                }
                return;
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnInstants - OK, InstantValues={0}",
                    Utils.ValueToStr(instantValues)
                );
            }
        }

        /// <summary>
        /// Same pattern as OnEvents. On an error code the callback receives archive number 0 and
        /// null values.
        /// </summary>
        private void OnArchive(ReceiveCommandParams commandParams, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnArchive, CommandParams={0}, Command={1}",
                    Utils.ValueToStr(commandParams),
                    Utils.ValueToStr(command)
                );
            }

            byte archiveNumber = 0;
            ArchiveValue[] archiveValues = null;
            CommandHeaderFromMeter header;

            if (commandParams.CommandHeader.ErrorCode == ErrorCode.NoError && !_protocol.DecodeArchive(command, out header, out archiveNumber, out archiveValues))
            {
                throw new Exception(
                    String.Format("LpWanClient.OnArchive. DecodeArchive - Fail, CommandParams={0}, Command={1}",
                        Utils.ValueToStr(commandParams),
                        Utils.DataToStr(command, true)
                    )
                );
            }

            _clientParams.ReceiveData.OnArchive(commandParams, archiveNumber, archiveValues);

            if (commandParams.CommandHeader.ErrorCode != ErrorCode.NoError)
            {
                if (_log.IsTrace(TraceLevel.Warning))
                {
                    _log.LogWarning(
                        "LpWanClient.OnArchive - False, Receive error, CommandParams={0}",
                        Utils.ValueToStr(commandParams)
                    );
                }
                return;
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnArchive - OK, ArchiveNumber={0}, ArchiveValues={1}",
                    archiveNumber,
                    Utils.ValueToStr(archiveValues)
                );
            }
        }

        /// <summary>
        /// Same pattern as OnEvents. On an error code the callback receives a default
        /// MeterPassport.
        /// </summary>
        private void OnMeterPassport(ReceiveCommandParams commandParams, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnMeterPassport, CommandParams={0}, Command={1}",
                    Utils.ValueToStr(commandParams),
                    Utils.ValueToStr(command)
                );
            }

            MeterPassport passport = default(MeterPassport);
            CommandHeaderFromMeter header;

            if (commandParams.CommandHeader.ErrorCode == ErrorCode.NoError && !_protocol.DecodeMeterPassport(command, out header, out passport))
            {
                throw new Exception(
                    String.Format("LpWanClient.OnMeterPassport, DecodeMeterPassport - Fail, CommandParams={0}, Command={1}",
                        Utils.ValueToStr(commandParams),
                        Utils.DataToStr(command, true)
                    )
                );
            }

            _clientParams.ReceiveData.OnMeterPassport(commandParams, passport);

            if (commandParams.CommandHeader.ErrorCode != ErrorCode.NoError)
            {
                if (_log.IsTrace(TraceLevel.Warning))
                {
                    _log.LogWarning(
                        "LpWanClient.OnMeterPassport - False, Receive error, CommandParams={0}",
                        Utils.ValueToStr(commandParams)
                    );
                }
                return;
            }

            if (_log.IsTrace(TraceLevel.Info))
            {
                _log.Log(
                    "LpWanClient.OnMeterPassport - OK, Passport={0}",
                    Utils.ValueToStr(passport)
                );
            }
        }

        /// <summary>
        /// Unlike the other push handlers, it decodes the body whatever the header's error code,
        /// and a decode failure throws. An error-coded state push therefore reaches the callback
        /// only when its body still decodes. It also logs at Verbose rather than Info level.
        /// </summary>
        private void OnMeterState(ReceiveCommandParams commandParams, byte[] command)
        {
            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log("LpWanClient.OnMeterState, CommandParams={0}, Command={1}",
                        Utils.ValueToStr(commandParams),
                        Utils.ValueToStr(command)
                    );
            }

            MeterStateParams state;
            CommandHeaderFromMeter header;

            if (!_protocol.DecodeMeterState(command, out header, out state))
            {
                throw new Exception(
                    String.Format("LpWanClient.OnMeterState, DecodeMeterState - Fail, CommandParams={0}, Command={1}",
                        Utils.ValueToStr(commandParams),
                        Utils.DataToStr(command, true)
                    )
                );
            }

            _clientParams.ReceiveData.OnMeterState(commandParams, state);

            if (commandParams.CommandHeader.ErrorCode != ErrorCode.NoError)
            {
                if (_log.IsTrace(TraceLevel.Warning))
                {
                    _log.LogWarning(
                        "LpWanClient.OnMeterState - False, Receive error, CommandParams={0}",
                        Utils.ValueToStr(commandParams)
                    );
                }
                return;
            }

            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log("LpWanClient.OnMeterState - OK, MeterState={0}",
                    Utils.ValueToStr(state)
                );
            }
        }

        /// <summary>
        /// Matches an answer to a pending command by its one-byte number. Among commands in
        /// WaitAnswer with that number, it picks the one whose creation time is closest to now,
        /// which is the most recently created. Example: ids 3 (created ten minutes ago) and 259
        /// (created one minute ago) both carry number 3, so 259 is chosen. At equal distance, the
        /// one earlier in the list is kept because of the &gt;= comparison.
        /// </summary>
        private bool GetCommand(MeterParams meterParams, byte commandNumber, out CommandSettings command)
        {
            command = null;
            IReadOnlyList<CommandSettings> commands;
            GetCommands(meterParams, out commands);

            if (commands == null)
                return false;

            foreach (CommandSettings commandSettings in commands)
            {
                if (commandSettings.CommandNumber == commandNumber && commandSettings.CommandState == CommandState.WaitAnswer)
                {
                    if (command != null)
                    {
                        if (Math.Abs((commandSettings.CreateTime - DateTime.UtcNow).TotalMilliseconds) >= Math.Abs((command.CreateTime - DateTime.UtcNow).TotalMilliseconds))
                        {
                            continue;
                        }
                    }

                    command = commandSettings;
                }
            }

            return (command != null);
        }

        /// <summary>
        /// Removes every buffered package of the decoded command, matched by meter and command
        /// number. Walking from the end keeps the indexes still to visit valid while RemoveAt
        /// shifts later items down.
        /// </summary>
        private void DeletePackages(PackageParams firstPackage, List<PackageParams> packages)
        {
            for (int index = packages.Count - 1; index >= 0; index--)
            {
                if (packages[index].MeterType == firstPackage.MeterType &&
                    packages[index].SerialNumber == firstPackage.SerialNumber &&
                    packages[index].CommandNumber == firstPackage.CommandNumber)
                {
                    packages.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Drops the oldest packages until at most 200 remain. Example: 203 buffered packages lose
        /// the first three.
        /// </summary>
        private void CompressPackages(List<PackageParams> packages)
        {
            while (packages.Count > 200)
            {
                packages.RemoveAt(0);
            }
        }

        /// <summary>
        /// Only encrypted packages need the password; unencrypted ones get an empty string without
        /// a database lookup.
        /// </summary>
        private string GetMeterPassword(PackageParams packageParams)
        {
            string meterPassword = String.Empty;
            if ((packageParams.PackageOptions & PackageOptions.Encrypted) != 0)
            {
                MeterParams meterParams = new MeterParams()
                {
                    MeterType = packageParams.MeterType,
                    SerialNumber = packageParams.SerialNumber
                };
                meterPassword = GetMeterPassword(meterParams);
            }
            return meterPassword;
        }

        /// <summary>
        /// Throws instead of returning an empty string, so packages are never encrypted or
        /// decrypted without a stored password.
        /// </summary>
        private string GetMeterPassword(MeterParams meterParams)
        {
            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.GetMeterPassword, MeterParams={0}",
                    Utils.ValueToStr(meterParams)
                );
            }

            string result;
            if (!_clientParams.Database.GetPassword(meterParams, out result))
            {
                throw new Exception(
                    String.Format("LpWanClient.GetMeterPassword, Password not exist, MeterParams={0}",
                        Utils.ValueToStr(meterParams)
                    )
                );
            }

            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.GetMeterPassword - OK"
                );
            }
            return result;
        }

        /// <summary>
        /// Reads, increments and writes back the counter through the database. A meter with no
        /// stored counter starts at 0, so its first command id is 1, and the next one gets 2. The
        /// new value is stored before it is returned.
        /// </summary>
        private int GetCommandId(MeterParams meterParams)
        {
            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.GetCommandId, MeterParams={0}",
                    Utils.ValueToStr(meterParams)
                );
            }

            int commandId;
            if (!_clientParams.Database.GetCommandId(meterParams, out commandId))
            {
                commandId = 0;
            }

            commandId++;
            _clientParams.Database.SetCommandId(meterParams, commandId);

            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.GetCommandId - OK, Result={0}",
                    commandId
                );
            }

            return commandId;
        }

        /// <summary>
        /// Stores the command through the database, with logging around the call.
        /// </summary>
        private void AddCommand(MeterParams meterParams, CommandSettings command)
        {
            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.AddCommand, MeterParams={0}, Command={1}",
                    Utils.ValueToStr(meterParams),
                    Utils.ValueToStr(command)
                );
            }

            _clientParams.Database.AddCommand(meterParams, command);

            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.AddCommand - OK"
                );
            }
        }

        /// <summary>
        /// The database's result is only logged, so deleting a command that is already gone is not
        /// treated as an error.
        /// </summary>
        private void DeleteCommand(MeterParams meterParams, int commandId)
        {
            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.DeleteCommand, MeterParams={0}, CommandId={1}",
                    Utils.ValueToStr(meterParams),
                    commandId
                );
            }

            bool result = _clientParams.Database.DeleteCommand(meterParams, commandId);

            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.DeleteCommand - OK, Result={0}",
                    result
                );
            }
        }

        /// <summary>
        /// The int overload, keyed by command id and used by GetCommandState.
        /// </summary>
        private bool GetCommand(MeterParams meterParams, int commandId, out CommandSettings command)
        {
            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.GetCommand, MeterParams={0}, CommandId={1}",
                    Utils.ValueToStr(meterParams),
                    commandId
                );
            }

            bool result = _clientParams.Database.GetCommand(meterParams, commandId, out command);

            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.GetCommand - OK, Result={0}, Command={1}",
                    result,
                    Utils.ValueToStr(command)
                );
            }

            return result;
        }

        /// <summary>
        /// Passes the new state and the send time to the database together. SendCommand uses it to
        /// move a command to WaitAnswer. The result is only logged.
        /// </summary>
        private void SetCommandState(MeterParams meterParams, int commandId, CommandState commandState, DateTime sendTime)
        {
            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.SetCommandState, MeterParams={0}, CommandId={1}, CommandState={2}, SendTime={3}",
                    Utils.ValueToStr(meterParams),
                    commandId,
                    Utils.ValueToStr(commandState),
                    Utils.ValueToStr(sendTime)
                );
            }

            bool result = _clientParams.Database.SetCommandState(meterParams, commandId, commandState, sendTime);

            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.SetCommandState - OK, Result={0}",
                    result
                );
            }
        }

        #region Class ILpWanDatabase

        /// <summary>
        /// All meter and command storage goes through _clientParams.Database, so the pending
        /// commands live outside this class. Callers treat a null list as nothing to do.
        /// </summary>
        private void GetMeters(out IReadOnlyList<MeterParams> meters)
        {
            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log("LpWanClient.GetMeters");
            }

            _clientParams.Database.GetMeters(out meters);

            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.GetMeters - OK, Meters={0}",
                    Utils.ValueListToStr(meters)
                );
            }
        }

        /// <summary>
        /// Returns the meter's commands in the database's order; SendCommands and TimeoutMeter walk
        /// them in that order.
        /// </summary>
        private void GetCommands(MeterParams meterParams, out IReadOnlyList<CommandSettings> commands)
        {
            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.GetCommands, MeterParams={0}",
                    Utils.ValueToStr(meterParams)
                );
            }

            _clientParams.Database.GetCommands(meterParams, out commands);

            if (_log.IsTrace(TraceLevel.Verbose))
            {
                _log.Log(
                    "LpWanClient.GetCommands - OK, Commands={0}",
                    Utils.ValueListToStr(commands)
                );
            }
        }

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Written to the log by Open together with the client parameters.
        /// </summary>
        private const string VERSION = "1.0.21";
        /// <summary>
        /// Milliseconds after a meter's last package during which the one-argument SendCommands
        /// still sends to it.
        /// </summary>
        private const int NTP_INTERVAL = 1000;
        /// <summary>
        /// Cap on the commands per meter counted as in flight during one SendCommands pass.
        /// </summary>
        private const int ANSWER_MAX = 200;

        private LpWanClientParams _clientParams;
        private ILog _log;
        /// <summary>
        /// Local listening endpoint on every address; ReceiveCallback also uses it as the
        /// placeholder sender endpoint.
        /// </summary>
        private IPEndPoint _endPoint;
        /// <summary>
        /// Null while closed; replaced or cleared under _lock.
        /// </summary>
        private UdpClient _udpClient;
        private Timer _timeoutTimer;

        /// <summary>
        /// One protocol encoder and decoder used by every thread of this client.
        /// </summary>
        private ProtocolClient _protocol = new ProtocolClient();
        /// <summary>
        /// Guards _udpClient.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Guards _receiveData and each ReceiveMeterParams inside it.
        /// </summary>
        private object _lockReceive = new object();

        /// <summary>
        /// Per-meter receive state keyed by LpWanClientHelper.GetMeterKey. It holds the buffered
        /// packages, the stopwatch and endpoint of the last package, and the saved clock-write
        /// options.
        /// </summary>
        private Dictionary<string, ReceiveMeterParams> _receiveData = new Dictionary<string, ReceiveMeterParams>();

        #endregion
    }
}
