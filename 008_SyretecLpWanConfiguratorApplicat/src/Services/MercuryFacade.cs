/*
 * Talks to a meter over a serial port by writing framed commands and reading answers of a fixed
 * size. ConnectAsync opens the port from the OptoPortConnection settings and stores the port with
 * those settings, then tests the link with a channel test. SetupTransparentModeAsync reuses both
 * to open an admin channel and then enable transparent mode. Every command gets a CRC appended and
 * is sent by ExecuteCommand. Its answer must pass the CRC check and the command's own success
 * test, or a BusinessLogicException is thrown. CloseAsync and the next ConnectAsync release the
 * port.
 */
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Services;
using Syretec.Mercury.LpWan.Protocol;
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Domain;

namespace Syretec.LpWan.Configurator.Application.Services
{
    public class MercuryFacade : IMercuryFacade
    {
        /// <summary>
        /// Milliseconds. Used both as the port's ReadTimeout and as the overall limit passed to
        /// ExecuteCommand.
        /// </summary>
        private const int ReadTimeout = 5000;
        private readonly IMercuryCrc _mercuryCrc;
        private readonly ILogger _logger;
        /// <summary>
        /// Set only by ConnectAsync and read by the transparent-mode setup. It is null until the
        /// first port open succeeds.
        /// </summary>
        private SerialPort _serialPort;
        private OptoPortConnection _params;

        public MercuryFacade(IMercuryCrc mercuryCrc, ILogger logger)
        {
            _mercuryCrc = mercuryCrc ?? throw new ArgumentNullException(nameof(mercuryCrc));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<bool> ConnectAsync(OptoPortConnection @params)
        {
            var logPrefix = GetType().Name + ": " + nameof(ConnectAsync);
            _logger.Info($"{logPrefix}: Starting ...");

            // Releases any port left from an earlier connection before a new one is created.
            EnsureConnectionClosed();

            var serialPort = new SerialPort()
            {
                PortName = @params.PortName,
                BaudRate = @params.PortBaudRate,
                DataBits = @params.PortDataBits,
                Parity = (Parity)@params.PortParity,
                StopBits = (StopBits)@params.PortStopBits,
                Handshake = Handshake.None,
                RtsEnable = @params.Rts,
                DtrEnable = @params.Dtr,
                ReadTimeout = ReadTimeout
            };

            _logger.Debug($"{logPrefix}: Opening port ( {@params.PortName} ) ...");
            // SerialPort.Open blocks, so it runs on a pool thread and the caller is not held up.
            await Task.Run(() =>
            {
                serialPort.Open();
            });
            _logger.Debug($"{logPrefix}: Opening port ( {@params.PortName} ) ... Done");

            // Stored before the channel test runs. If the test fails, the port stays open until
            // CloseAsync or the next ConnectAsync.
            _serialPort = serialPort;
            _params = @params;

            // send check command
            var cmd = ChannelTestCommand((byte)_params.MeterAddress);
            _logger.Debug($"{logPrefix}: Executing command: {cmd}");
            var ans = await ExecuteCommand(cmd, ReadTimeout);
            _logger.Debug($"{logPrefix}: Answer: {ans}");
            var crcGood = _mercuryCrc.CheckCrc(ans);
            _logger.Debug($"{logPrefix}: Is Crc good?: {crcGood}");

            if (!crcGood)
                throw new BusinessLogicException($"Incorrect CRC in answer on {cmd.Name}");

            if (!cmd.IsSuccessAnswer(ans))
                throw new BusinessLogicException($"{cmd.Name} failed");

            _logger.Info($"{logPrefix}: Done");

            return true;
        }

        /// <summary>
        /// The method supposes that COM port has been initialized
        /// </summary>
        public async Task SetupTransparentModeAsync(int portNumber, int duration, int inactiveTimeout)
        {
            var logPrefix = GetType().Name + ": " + nameof(SetupTransparentModeAsync);
            _logger.Info($"{logPrefix}: Starting ...");

            // Needs a successful ConnectAsync first, because _params and _serialPort are null
            // before that. The meter address is cut to one byte.
            var address = (byte)(_params.MeterAddress);
            var password = _params.MeterPassword;

            // send open command
            var cmdOpen = ChannelOpenCommand(address, AccessLevels.Admin, password);
            _logger.Debug($"{logPrefix}: Executing command: {cmdOpen}");
            var ansOpen = await ExecuteCommand(cmdOpen, ReadTimeout);
            _logger.Debug($"{logPrefix}: Answer: {ansOpen}");
            var crcGoodOpen = _mercuryCrc.CheckCrc(ansOpen);
            _logger.Debug($"{logPrefix}: Is Crc good?: {crcGoodOpen}");

            if (!crcGoodOpen)
                throw new BusinessLogicException($"Incorrect CRC in answer on {cmdOpen.Name}");

            if (!cmdOpen.IsSuccessAnswer(ansOpen))
                throw new BusinessLogicException($"{cmdOpen.Name} failed");

            // send enable transparent mode command
            var associatedPort = (byte) 0x03;
            // Port number and inactivity timeout are cast to single bytes, so values above 255
            // keep only their low eight bits.
            var targetChannel = (byte) portNumber;

            var cmdEnable = TransparentModeEnable(address, associatedPort, targetChannel, (byte)inactiveTimeout, duration);
            _logger.Debug($"{logPrefix}: Executing command: {cmdEnable}");

            var ansEnable = await ExecuteCommand(cmdEnable, ReadTimeout);
            _logger.Debug($"{logPrefix}: Answer: {ansEnable}");
            var crcGoodEnable = _mercuryCrc.CheckCrc(ansEnable);
            _logger.Debug($"{logPrefix}: Is Crc good?: {crcGoodEnable}");

            if (!crcGoodEnable)
                throw new BusinessLogicException($"Incorrect CRC in answer on {cmdEnable.Name}");

            if (!cmdEnable.IsSuccessAnswer(ansEnable))
                throw new BusinessLogicException($"{cmdEnable.Name} failed");

            _logger.Info($"{logPrefix}: Done");
        }

        public async Task CloseAsync()
        {
            await Task.Run(() => {
                EnsureConnectionClosed();
            });
        }

        /// <summary>
        /// Each step is null-conditional, so nothing happens when no port is held. Both buffers are
        /// discarded before the port is closed and disposed.
        /// </summary>
        private void EnsureConnectionClosed()
        {
            _serialPort?.DiscardInBuffer();
            _serialPort?.DiscardOutBuffer();
            _serialPort?.Close();
            _serialPort?.Dispose();
            _serialPort = null;
        }

        private Command ChannelTestCommand(byte meterAddress)
        {
            // The expected answer is four bytes. The test checks the echoed address and a zero in
            // the first two, and the last two are the CRC that CheckCrc strips off.
            return WithCrc(new Command("CHANNEL_TEST",
                new byte[] { meterAddress, 0x00 }, 
                4,
                a => (a[0] == meterAddress) && (a[1] == 0x00)
            ));
        }

        private Command ChannelOpenCommand(byte meterAddress, AccessLevels accessLevel, string password)
        {
            // The frame length depends on the password, because its bytes from
            // ProtocolHelper.TextEncoding follow the address, 0x01 and the access-level byte.
            return WithCrc(new Command("CHANNEL_OPEN",
                new byte[] { meterAddress, 0x01, (byte)accessLevel }.Concat(ProtocolHelper.TextEncoding.GetBytes(password)).ToArray(),
                4,
                a => (a[0] == meterAddress) && (a[1] == 0x00)
            ));
        }

        private Command TransparentModeEnable(byte meterAddress, byte srcPort, byte dstPort, byte inactiveTimeout, int duration)
        {
            // Duration is written high byte first, unlike the CRC: 300 becomes 0x01, 0x2C. Values
            // above 65535 lose their upper bits in the cast.
            return WithCrc(new Command("TRANSPARENT_MODE_ENABLE",
                new byte[] { meterAddress, 0x03, 0x04, 0x01, srcPort, dstPort, inactiveTimeout, (byte)(duration / 256), (byte)(duration % 256) },
                4,
                a => (a[0] == meterAddress) && (a[1] == 0x00)
            ));
        }

        /// <summary>
        /// Writes the whole frame, then keeps reading until ExpectedAnswerSize bytes have arrived,
        /// since one Read may return fewer bytes than asked. A Read that gets no data within the
        /// port's ReadTimeout throws TimeoutException. Otherwise the elapsed time is checked after
        /// each read and its 100 ms pause, and the method throws once timeoutMs is reached.
        /// </summary>
        private async Task<Answer> ExecuteCommand(Command cmd, int timeoutMs)
        {
            _serialPort.Write(cmd, 0, cmd.Length);

            var sizeRead = 0;
            var buffer = new byte[cmd.ExpectedAnswerSize];

            var sw = new Stopwatch();
            sw.Start();
            while (sizeRead < cmd.ExpectedAnswerSize)
            {
                var read = await Task.Run(() => _serialPort.Read(buffer, sizeRead, cmd.ExpectedAnswerSize - sizeRead));

                sizeRead += read;

                await Task.Delay(100);

                if (timeoutMs <= sw.ElapsedMilliseconds)
                    throw new TimeoutException($"Read {cmd.Name} answer");
            }

            return new Answer(buffer);
        }

        private Command WithCrc(Command cmd)
        {
            // Rebuilds the command with the CRC appended to its bytes and keeps its name, expected
            // size and success test.
            return new Command(cmd.Name, _mercuryCrc.AddCrc(cmd), cmd.ExpectedAnswerSize, cmd.IsSuccessAnswer);
        }

        enum AccessLevels : byte
        {
            User = 0x01,
            Admin = 0x02
        }

        /// <summary>
        /// Pairs a frame's bytes with the answer size to read and the test for success. The
        /// implicit conversion lets it be passed straight to SerialPort.Write and to the CRC
        /// helpers.
        /// </summary>
        class Command
        {
            private readonly byte[] _data;
            public string Name { get; }
            public byte ExpectedAnswerSize { get; }
            public Func<Answer, bool> IsSuccessAnswer { get; }

            public Command(string name, byte[] data, byte expectedAnswerSize, Func<Answer, bool> isSuccessAnswer)
            {
                Name = name;
                ExpectedAnswerSize = expectedAnswerSize;
                IsSuccessAnswer = isSuccessAnswer;
                _data = data;
            }

            public static implicit operator byte[](Command c)
            {
                return c._data;
            }

            public int Length => _data.Length;

            public override string ToString()
            {
                // Formats as the name followed by comma-separated hex bytes without padding, so a
                // command X with bytes {0x01, 0x0A} prints "X: 1,A".
                return Name + ": " + _data.Aggregate(string.Empty, (s, b) =>
                           string.IsNullOrEmpty(s) ? string.Format("{0:X}", b) : string.Format("{0},{1:X}", s, b));
            }
        }

        /// <summary>
        /// Wraps the raw answer bytes. The indexer feeds the success tests, and the implicit
        /// conversion feeds CheckCrc.
        /// </summary>
        class Answer
        {
            private readonly byte[] _data;

            public Answer(byte[] data)
            {
                _data = data;
            }

            public static implicit operator byte[](Answer a)
            {
                return a._data;
            }

            public byte this[int index] => _data[index];

            public override string ToString()
            {
                return _data.Aggregate(string.Empty, (s, b) =>
                           string.IsNullOrEmpty(s) ? string.Format("{0:X}", b) : string.Format("{0},{1:X}", s, b)) ?? "";
            }
        }
    }
}
