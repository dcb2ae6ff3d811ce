/*
 * Drives a meter over DLMS/HDLC through the DecoderLibrary and DefinitionLibrary types.
 * ConnectAsync builds a serial port and the client and server addresses, then runs the disconnect,
 * SNRM and AARQ sequence under a 20-second limit. If that succeeds, it keeps the port and the
 * addresses. SetupTransparentModeAsync reuses them to write one parameter string and expects a
 * reply of all zeros. Each operation wraps the kept SerialPort in a new DLMSPort, which is opened
 * and then closed in a finally block. The constructor also points the static BasicClass.logger at
 * this instance's logger.
 */
namespace Syretec.LpWan.Configurator.Application.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Threading.Tasks;
    using DecoderLibrary;
    using DefinitionLibrary;
    using Syretec.LpWan.Configurator.Domain;
    using Syretec.LpWan.Configurator.Exceptions;
    using Syretec.LpWan.Configurator.Logging;
    using Syretec.LpWan.Configurator.Services;
    using Syretec.Mercury.LpWan.Protocol;
    using Syretec.Types;
    using TPLLibrary;
    using ILogger = Syretec.LpWan.Configurator.Logging.ILogger;

    public class SpodesFacade : ISpodesFacade
    {
        private readonly ILogger _logger;
        private const int InputLogicalServerAddress = 1;
        private const int InputClientAddress = 48;
        /// <summary>
        /// Set together with _serialPort only after the connect sequence succeeds, and cleared
        /// together with it in EnsureConnectionClosed.
        /// </summary>
        private Connection _currentConnection;
        private SerialPort _serialPort;

        public SpodesFacade(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // This is static and shared, so every new SpodesFacade replaces the logger used by
            // BasicClass code.
            BasicClass.logger = new LoggerAdapter(_logger);
        }

        private void EnsureConnectionClosed()
        {
            _serialPort?.Close();
            _serialPort?.Dispose();
            _serialPort = null;
            _currentConnection = null;
        }

        private bool IsConnected => _currentConnection != null;

        public async Task<bool> ConnectAsync(OptoPortConnection @params)
        {
            var logPrefix = GetType().Name + ": " + nameof(ConnectAsync);

            // Runs the library's command list on a pool thread. Any error type other than ErrorOk,
            // including those tested by name, is thrown as the DLMSError itself. So a returned
            // list means the library reported no error.
            async Task<List<AnswerResult>> ExecCommands(DLMSPort port, Command[] cmdList)
            {
                return await Task.Run(() =>
                {
                    //установка соединения и передача данных
                    var err = new DLMSError();
                    // Starts at ErrorOk, so only an error set by ExecuteCommands changes it.
                    err.typeError = DLMSError.TypeError.ErrorOk;
                    var listRead = port.ExecuteCommands(cmdList, ref err);

                    if (err.typeError == DLMSError.TypeError.PortClose)
                        throw err;

                    if (err.typeError == DLMSError.TypeError.ErrorConnectNoMeter)
                        throw err;

                    if (err.typeError == DLMSError.TypeError.ErrorOpenPort)
                        throw err;

                    if (err.typeError == DLMSError.TypeError.ErrorSendAndRead)
                        throw err;

                    if (err.typeError == DLMSError.TypeError.ErrorParsePacketPacketBadCRC)
                        throw err;

                    if (err.typeError == DLMSError.TypeError.ErrorBadKeyFrameCounter)
                        throw err;

                    if (err.typeError != DLMSError.TypeError.ErrorOk)
                        throw err;

                    return listRead;
                });
            }

            _logger.Info($"{logPrefix}: Starting ...");

            EnsureConnectionClosed();

            // The port is only configured here; opening it is left to DLMSPort.Open inside the
            // timed work.
            var serialPort = Utils.CreateSerialPort(@params.PortName, @params.PortBaudRate, @params.PortDataBits, (Parity) @params.PortParity, (StopBits) @params.PortStopBits, @params.Dtr, @params.Rts);

            // With InputClientAddress 48, the client address is 48 * 2 + 1 = 97.
            var clientAddress = Utils.CalcClientAddress(InputClientAddress);
            // Example: meter address 5 and logical address 1 give 2 * 256 + 11 = 523; see
            // CalcServerAddress.
            var serverAddress = Utils.CalcServerAddress(@params.MeterAddress, InputLogicalServerAddress);
            
            // The order is disconnect, SNRM, then AARQ. Only the AARQ answer is checked
            // afterwards.
            var commands = Utils.CreateCommandForConnectionDlms48(clientAddress, serverAddress, RandomString.Generate());

            // The connect work runs as a delegate under RunWithTimeout with a 20-second span. Its
            // returned list is not used afterwards, so success is shown only by the lack of an
            // exception.
            using (var mTaskWithTimeout = new Func<List<AnswerResult>>(() =>
            {
                var port = new DLMSPort(serialPort, @params.MeterAddress);

                _logger.Info($"{logPrefix}: DLMSPort has been created");

                port.Open();

                _logger.Info($"{logPrefix}: New port has been opened");

                try
                {
                    _logger.Info($"{logPrefix}: Execute Connection Commands");

                    // .Result blocks inside the timed delegate, and a DLMSError thrown by
                    // ExecCommands comes out of it wrapped in an AggregateException.
                    var listRead = ExecCommands(port, commands).Result;

                    _logger.Info($"{logPrefix}:Executing Connection Commands has been finished");

                    if (listRead == null)
                        throw new BusinessLogicException("User break or no connection with meter");

                    // Success needs an answer whose write command is described as AARQ, the name
                    // that CreateCommandForConnectionDlms48 gives the third command.
                    if (!(listRead.Any(ar => ar.WtriteCommand.describCommand == "AARQ")))
                        throw new BusinessLogicException("No connection with meter");
                    
                    return listRead;
                }
                finally
                {
                    // The DLMSPort is closed on every path, so each operation opens its own. The
                    // SerialPort object itself is kept in _serialPort.
                    port.Close();

                    _logger.Info($"{logPrefix}: The port has been closed");
                }
            }).RunWithTimeout(TimeSpan.FromSeconds(20), () => { _logger.Info($"{logPrefix}: count ms = {0}"); }, message => { }))
            {
                mTaskWithTimeout.ExecuteTaskWithTimeout();
            }
            
            _logger.Info($"{logPrefix}: Connection Commands has been executed");

            // Reached only if the timed work did not throw. A failed connect leaves both fields
            // null, as EnsureConnectionClosed left them.
            _serialPort = serialPort;
            _currentConnection = new Connection(clientAddress, serverAddress);

            return true;
        }

        /// <summary>
        /// The method supposes that COM port has been initialized
        /// </summary>
        public async Task SetupTransparentModeAsync(int portNumber, int duration, int inactiveTimeout)
        {
            var logPrefix = GetType().Name + ": " + nameof(SetupTransparentModeAsync);

            async Task<List<AnswerResult>> ExecCommands(DLMSPort port, Command[] cmdList)
            {
                return await Task.Run(() =>
                {
                    //установка соединения и передача данных
                    var err = new DLMSError();
                    err.typeError = DLMSError.TypeError.ErrorOk;
                    var listRead = port.ExecuteCommands(cmdList, ref err);

                    if (err.typeError == DLMSError.TypeError.PortClose)
                        throw err;

                    if (err.typeError == DLMSError.TypeError.ErrorConnectNoMeter)
                        throw err;

                    if (err.typeError == DLMSError.TypeError.ErrorOpenPort)
                        throw err;

                    if (err.typeError == DLMSError.TypeError.ErrorSendAndRead)
                        throw err;

                    if (err.typeError == DLMSError.TypeError.ErrorParsePacketPacketBadCRC)
                        throw err;

                    if (err.typeError == DLMSError.TypeError.ErrorBadKeyFrameCounter)
                        throw err;

                    if (err.typeError != DLMSError.TypeError.ErrorOk)
                        throw err;

                    return listRead;
                });
            }

            _logger.Info($"{logPrefix}: Starting ...");

            var valueObis = "F0000001FF";
            // Port number in two hex digits, duration in four and inactivity timeout in two: port
            // 2, duration 300 and timeout 30 give "02012C1E". A value too large for its width
            // prints extra digits and changes the string length.
            var parameterValue = string.Concat(portNumber.ToString("X2"), duration.ToString("X4"), inactiveTimeout.ToString("X2"));
            
            // Needs _currentConnection from a successful ConnectAsync; it is null otherwise.
            var writeSetupTransparentModeCommands = Utils.CreateCommandForConnectionEncryptDecrypt(_currentConnection.ClientAddress, _currentConnection.ServerAddress, valueObis, parameterValue);

            // Same timed pattern as ConnectAsync, here with one write command and a stricter check
            // of the reply.
            using (var mTaskWithTimeout = new Func<List<AnswerResult>>(() =>
            {
                // Uses the constructor without a meter address, unlike ConnectAsync.
                var port = new DLMSPort(_serialPort);

                _logger.Info($"{logPrefix}: DLMSPort has been created");

                port.Open();

                _logger.Info($"{logPrefix}: New port has been opened");

                try
                {
                    _logger.Info($"{logPrefix}: Execute Setup Transparemt Mode Commands");
                        
                    var resultList = ExecCommands(port, writeSetupTransparentModeCommands).Result;
                    
                    _logger.Info($"{logPrefix}: Executing Commands has been finished");

                    if (resultList == null)
                        throw new BusinessLogicException("Null result");

                    // The reply must be exactly one result with no error description and only zero
                    // bytes in ReadAnswer. An empty ReadAnswer also passes.
                    if (resultList.Count != 1)
                        throw new BusinessLogicException("Result must be single");

                    var result = resultList[0];
                    
                    if (!string.IsNullOrEmpty(result.DesribError))
                        throw new BusinessLogicException($"Result has error: {result.DesribError}");

                    foreach (var value in result.ReadAnswer)
                    {
                        if (value == 0)
                            continue;

                        throw new BusinessLogicException("Result value must be equal zero");
                    }
                    
                    return resultList;
                }
                finally
                {
                    port.Close();

                    _logger.Info($"{logPrefix}: The port has been closed");
                }
            }).RunWithTimeout(TimeSpan.FromSeconds(20), () => { _logger.Info($"{logPrefix}: count ms = {0}"); }, message => { }))
            {
                mTaskWithTimeout.ExecuteTaskWithTimeout();
            }

            _logger.Info($"{logPrefix}: Done");
        }

        /// <summary>
        /// Runs the close on a pool thread. It only acts on a port that is held, because each step
        /// is null-conditional.
        /// </summary>
        public async Task CloseAsync()
        {
            await Task.Run(() => {
                EnsureConnectionClosed();
            });
        }

        /// <summary>
        /// Client and server addresses computed during connect and reused by later writes.
        /// </summary>
        private class Connection
        {
            public Connection(int clientAddress, int serverAddress)
            {
                ClientAddress = clientAddress;
                ServerAddress = serverAddress;
            }

            public int ClientAddress { get; }

            public int ServerAddress { get; }
        }

        private static class Utils
        {
            public static SerialPort CreateSerialPort(
                string portName, 
                int baudRate, 
                int dataBits, 
                Parity parity, 
                StopBits stopBits,
                bool dtr, 
                bool rts)
            {
                // No ReadTimeout is set, so the SerialPort default applies. Handshake is off and
                // the write buffer is 4096 bytes.
                return new SerialPort
                {
                    PortName = portName,
                    BaudRate = Convert.ToInt32(baudRate),
                    DataBits = Convert.ToInt32(dataBits),
                    Parity = parity,
                    StopBits = stopBits,
                    WriteBufferSize = 4096,
                    Handshake = Handshake.None,
                    RtsEnable = rts,
                    DtrEnable = dtr
                };
            }

            public static int CalcClientAddress(int inputClientAddress)
            {
                // Doubles the address and sets the low bit: 48 gives 97.
                return inputClientAddress * 2 + 1;
            }

            /// <summary>
            /// Odd logical addresses are doubled and even ones are kept as they are. The physical
            /// address is doubled plus one. The logical part fills the upper byte and the physical
            /// part the lower one: physical 5 and logical 1 give 2 * 256 + 11 = 523.
            /// </summary>
            public static int CalcServerAddress(int physicalServerAddress, int logicalServerAddress)
            {
                var tempLogicalServerAddress = (logicalServerAddress % 2 == 1) ? (logicalServerAddress * 2) : (logicalServerAddress);

                var tempPhysicalServerAddress = physicalServerAddress * 2 + 1;

                return tempLogicalServerAddress * 256 + tempPhysicalServerAddress;
            }

            public static Command[] CreateCommandForConnectionDlms48(int clientAddress, int serverAddress, string randomString32)
            {
                var commands = new[]
                {
                    Command.createCommand(createCommnadHDLC.commandDISCONECT(clientAddress, serverAddress), "DISCONECT", 1),
                    Command.createCommand(createCommnadHDLC.commandSNRM(clientAddress, serverAddress), "SNRM", 1),
                    Command.createCommand(createCommnadHDLC.requestAARQpublicClient48(clientAddress, serverAddress, 0x10, randomString32), "AARQ", 1)
                };

                return commands;
            }

            public static Command[] CreateCommandForConnectionEncryptDecrypt(int clientAddress, int serverAddress, string obis, string parameters)
            {
                // Sets the static BasicClass.lastByteTypeFrame to the same 0x32 passed below. The
                // value stays set after this call returns.
                BasicClass.lastByteTypeFrame = 0x32;

                var list = new[]
                {
                    createCommnadHDLC.getNormaltMeodParameters(clientAddress, serverAddress, 0x32, obis, 1, parameters)
                };

                // Each generated string becomes one Command; here there is one.
                var commands = list.Select(cmdStr => Command.createCommand(cmdStr, "Send EncryptDecrypt Value", 1)).ToArray();

                return commands;
            }

            /// <summary>
            /// Copies the collection from BasicClass.str_To_Byte into an array. Any SystemException
            /// during the conversion gives null instead of throwing.
            /// </summary>
            static public byte[] StringToByteMass(string x)
            {
                try
                {   
                    var temp = BasicClass.str_To_Byte(x);
                    var tempDataH = new byte[temp.Count];
                    var countTemp = 0;
                    foreach (var t in temp)
                    {
                        tempDataH[countTemp] = t;
                        countTemp += 1;
                    }
                    return tempDataH;
                }
                catch (SystemException)
                {
                    return null;
                }
                
            }

            /// <summary>
            /// Rijndael with 128-bit blocks, the default CBC mode and no padding, so the input
            /// length must be a multiple of 16 bytes or closing the stream throws. Closing the
            /// CryptoStream flushes the final block before the MemoryStream is read.
            /// </summary>
            static public byte[] Encrypt(byte[] ENC, byte[] AES_KEY, byte[] AES_IV)
            {
                using (var rijndaelManaged = new RijndaelManaged())
                {
                    rijndaelManaged.KeySize = 128;
                    rijndaelManaged.BlockSize = 128;
                    rijndaelManaged.Padding = PaddingMode.None;

                    Stream memoryStream = new MemoryStream();

                    var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(AES_KEY, AES_IV), CryptoStreamMode.Write);
                    cryptoStream.Write(ENC, 0, ENC.Length);
                    cryptoStream.Close();

                    return (memoryStream as MemoryStream).ToArray();
                }
            }
            /// <summary>
            /// Mirror of Encrypt with a decryptor. The same key size, block size and no-padding
            /// rule apply.
            /// </summary>
            static public byte[] Decrypt(byte[] dec, byte[] aesKey, byte[] aesIV)
            {

                using (var rijndaelManaged = new RijndaelManaged())
                {
                    rijndaelManaged.KeySize = 128;
                    rijndaelManaged.BlockSize = 128;
                    rijndaelManaged.Padding = PaddingMode.None;

                    Stream memoryStream = new MemoryStream();

                    var cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(aesKey, aesIV), CryptoStreamMode.Write);
                    cryptoStream.Write(dec, 0, dec.Length);
                    cryptoStream.Close();

                    return (memoryStream as MemoryStream).ToArray();
                }
            }
        }

        /// <summary>
        /// Forwards library log calls to the application logger, with Trace sent to Debug.
        /// </summary>
        private class LoggerAdapter : DefinitionLibrary.ILogger
        {
            private readonly Syretec.LpWan.Configurator.Logging.ILogger _adaptee;

            public LoggerAdapter(ILogger adaptee)
            {
                _adaptee = adaptee ?? throw new ArgumentNullException(nameof(adaptee));
            }

            public void Info(string message)
            {
                _adaptee.Info(message);
            }

            public void Error(string message)
            {
                _adaptee.Error(message);
            }

            public void Trace(string message)
            {
                _adaptee.Debug(message);
            }
        }
    }
}
