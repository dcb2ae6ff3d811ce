// Stand-in for the LPWAN communication module and the meters behind it. It is no emulation of
// the real firmware: it answers the configurator's requests with the project's own device-side
// codec (Syretec.Mercury.LpWan.Protocol.ProtocolServer) from values it keeps in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types;
using ValueType = Syretec.Mercury.LpWan.Protocol.ValueType;

namespace LpWanDevice
{
    public sealed class LpWanModuleStandIn : IDisposable
    {
        public const string ModuleSerial = "00012345";
        private const int MaxPackageSize = 100;
        private static readonly TimeSpan FrameGap = TimeSpan.FromMilliseconds(500);

        private readonly ProtocolServer _protocol = new ProtocolServer();
        private readonly Stream _port;
        public Stream Port => _port;
        private readonly Thread _thread;
        private readonly object _lock = new object();
        private volatile bool _stop;
        private Dictionary<string, ConfigParams> _configs = DefaultConfigs();

        public LpWanModuleStandIn(Stream port)
        {
            _port = port;
            _thread = new Thread(Run) { IsBackground = true, Name = "LpWanModuleStandIn" };
            _thread.Start();
        }

        /// <summary>Opens the device end of a raw pty pair (or any character device).</summary>
        public static LpWanModuleStandIn Open(string path)
        {
            return new LpWanModuleStandIn(new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1));
        }

        public string WritePassword { get; set; } = string.Empty;
        /// <summary>A written password takes effect at the next reboot.</summary>
        private string _pendingPassword;
        public int RebootCount { get; private set; }
        /// <summary>Stays silent while set, as a module that is switched off.</summary>
        public bool Silent { get; set; }
        /// <summary>Answers transparent data sent to the meter port; null: the meter does not answer.</summary>
        public Func<byte[], byte[]> MeterTransparent { get; set; }
        public Dictionary<byte, MeterStandIn> Meters { get; } = new Dictionary<byte, MeterStandIn> { { 1, new MeterStandIn("41000001") } };

        public ConfigParams[] Configs
        {
            get { lock (_lock) return _configs.Values.ToArray(); }
        }

        /// <summary>The modem's OS version the module reports (its modem follows from it).</summary>
        public string OsVersion
        {
            set { var os = new ConfigCommunicateOsVersion { OsVersion = value }; lock (_lock) _configs[Key(os)] = os; }
        }

        private static string Key(ConfigParams c) => c.MeterNumber + "/" + c.ConfigType + "/" + (c as ConfigStringParam)?.Name;

        private static Dictionary<string, ConfigParams> DefaultConfigs()
        {
            var list = new ConfigParams[]
            {
                new ConfigCommunicateSerial { SerialNumber = ModuleSerial },
                new ConfigCommunicateOsVersion { OsVersion = "BC66NBR01A10" },
                new ConfigCommunicateSoftVersion { SoftVersion = "1.0.21" },
                new ConfigCommunicateHardVersion { HardVersion = "2.1" },
                new ConfigTimezone { Timezone = 180 },
                new ConfigDataChannels2
                {
                    MainChannels = new[] { new DataChannelParams2 { Protocol = DataChannelProtocol.LpWan, Address = "127.0.0.1", Port = 5000, MeterStatePeriod = new Period { Type = PeriodType.Hours, Value = 1 }, AckTimeout = 30 } },
                    ReserveChannels = new DataChannelParams2[0]
                },
                new ConfigGsmChannels
                {
                    Channels = new[] { new GsmChannel { ChannelType = CommChannelType.Main, ChannelKind = CommChannelKind.Ipv4, Apn = "internet", ApnUser = string.Empty, ApnPassword = string.Empty, PinCode = string.Empty, NtpServer = "pool.ntp.org", NtpPort = 123, NtpPeriod = 1440 } }
                },
                new ConfigDirectChannels { Channels = new DirectChannel[0] },
                new ConfigMeterParams { MeterNumber = 1, MeterType = MeterType.Mercury234Art, MeterProtocol = MeterProtocol.Mercury3Phase, MeterAddress = 1, Password = "111111", PortName = "0", PortBaud = 9600, PortParity = PortParity.None, PortDataBits = 8, PortStopBits = PortStopBits.One }
            };
            return list.ToDictionary(Key);
        }

        private void Run()
        {
            var buffer = new byte[4096];
            int length = 0;
            var packages = new List<PackageParams>();
            var read = new byte[512];
            var lastRead = DateTime.UtcNow;
            while (!_stop)
            {
                int n;
                try { n = _port.Read(read, 0, read.Length); }
                catch (Exception) { if (_stop) return; Thread.Sleep(50); continue; }
                if (n <= 0) { Thread.Sleep(10); continue; }
                // A frame or package comes without a pause: what is left unanswered when the line was quiet
                // starts none and is dropped, as a device drops what it cannot read.
                if (length + n > buffer.Length || DateTime.UtcNow - lastRead > FrameGap) length = 0;
                lastRead = DateTime.UtcNow;
                Buffer.BlockCopy(read, 0, buffer, length, n);
                length += n;
                if (AnswerMeterOnOpticalPort(buffer, length))
                {
                    length = 0;
                    continue;
                }
                if (DlmsMeter.TryAnswer(buffer, ref length, _port)) continue;
                int size;
                while ((size = _protocol.ReceivePackage(buffer, ref length, -1, true, MaxPackageSize)) > 0)
                {
                    if (_protocol.DecodePackage(buffer, 0, size, out var package)) packages.Add(package);
                    length -= size;
                    Buffer.BlockCopy(buffer, size, buffer, 0, length);
                    if (_protocol.DecodeCommand(packages, null, out var first, out var command))
                    {
                        packages.Clear();
                        try { Answer(first, command); }
                        catch (Exception ex) { Console.Error.WriteLine("LpWanModuleStandIn: " + ex.Message); }
                    }
                }
            }
        }

        private void Answer(PackageParams first, byte[] command)
        {
            if (Silent) return;
            // Meter number 0 addresses the module itself; an unaddressed write clears the configuration first.
            bool addressed = first.MeterType == MeterType.MeterNumber;
            byte.TryParse(first.SerialNumber, out var number);
            MeterStandIn meter = null;
            if (addressed && number != 0 && !Meters.TryGetValue(number, out meter))
                return; // no meter with this number: nobody answers
            byte[] answer;
            lock (_lock) answer = meter != null ? meter.Answer(_protocol, command, this) : AnswerModule(command, clear: !addressed);
            if (answer == null) return;
            var packages = _protocol.CreatePackages(new CommandParams
            {
                MeterType = first.MeterType,
                SerialNumber = meter != null ? meter.Serial : ModuleSerial,
                CommandNumber = first.CommandNumber,
                Response = true,
                MaxPackageSize = MaxPackageSize
            }, answer);
            foreach (var package in packages) _port.Write(package, 0, package.Length);
            _port.Flush();
        }

        /// <summary>The SPODES meter on the optical port.</summary>
        public DlmsMeterStandIn DlmsMeter { get; } = new DlmsMeterStandIn();

        /// <summary>Commands that switch the meter on the optical port into transparent mode.</summary>
        public int TransparentModeCount { get; private set; }

        /// <summary>
        /// Answers a Mercury meter frame (address, command, data, CRC-16 low byte first) that the
        /// optical-port connection sends before the module's packages: the channel test, the
        /// channel open with the meter password and the transparent mode enable. The answer is
        /// the address, a result code (0: done, 5: access denied) and the CRC.
        /// </summary>
        private bool AnswerMeterOnOpticalPort(byte[] buffer, int length)
        {
            ConfigMeterParams meter;
            lock (_lock) meter = _configs.Values.OfType<ConfigMeterParams>().FirstOrDefault(m => m.MeterNumber == 1);
            if (meter == null || length < 4 || buffer[0] != (byte)meter.MeterAddress || buffer[1] > 0x03) return false;
            if (Utils.Crc16(buffer, 0, length - 2) != (ushort)(buffer[length - 2] | buffer[length - 1] << 8)) return false;
            byte result = 0;
            if (buffer[1] == 0x01 && Encoding.UTF8.GetString(buffer, 3, length - 5) != meter.Password) result = 5;
            if (buffer[1] == 0x03 && result == 0) TransparentModeCount++;
            var answer = new byte[] { buffer[0], result, 0, 0 };
            var crc = Utils.Crc16(answer, 0, 2);
            answer[2] = (byte)(crc & 0xFF);
            answer[3] = (byte)(crc >> 8);
            _port.Write(answer, 0, answer.Length);
            _port.Flush();
            return true;
        }

        internal bool PasswordFits(ushort crc)
        {
            var data = Encoding.UTF8.GetBytes(WritePassword);
            return Utils.Crc16(data, 0, data.Length) == crc;
        }

        internal static byte[] Error(CommandFromMeter command, ErrorCode error)
        {
            return new ProtocolServer().CommandError(new CommandHeaderFromMeter { DateTime = DateTime.Now, Command = command, ErrorCode = error });
        }

        private byte[] AnswerModule(byte[] command, bool clear)
        {
            var now = DateTime.Now;
            if (!_protocol.DecodeHeader(command, out var header)) return null;
            switch (header.Command)
            {
                case CommandToMeter.ReadMeterState:
                    return _protocol.CommandMeterState(now, new MeterStateParams { LastConfig = now });
                case CommandToMeter.ReadConfigs:
                    if (!_protocol.DecodeReadConfiguration(command, out _, out var types)) return Error(CommandFromMeter.Configs, ErrorCode.IncorrectCommandFormat);
                    var configs = _configs.Values.Where(c => types.Length == 0 || types.Contains(c.ConfigType)).ToArray();
                    return _protocol.CommandReadConfiguration(now, configs);
                case CommandToMeter.WriteConfigs:
                    if (!_protocol.DecodeWriteConfiguration(command, out _, out var crc, out var written)) return Error(CommandFromMeter.ResultWriteConfigs, ErrorCode.IncorrectCommandFormat);
                    if (!PasswordFits(crc)) return Error(CommandFromMeter.ResultWriteConfigs, ErrorCode.IncorrectPassword);
                    // An unaddressed write replaces the configuration: an empty one is the factory reset.
                    if (clear) _configs = DefaultConfigs();
                    foreach (var config in written)
                    {
                        if (config is ConfigPasswords passwords) _pendingPassword = passwords.WritePassword ?? string.Empty;
                        else _configs[Key(config)] = config;
                    }
                    return _protocol.CommandWriteConfiguration(now, written.Select(c => c.ConfigType).ToArray());
                case CommandToMeter.Reboot:
                    if (!_protocol.DecodeReboot(command, out _, out var rebootCrc)) return Error(CommandFromMeter.ResultReboot, ErrorCode.IncorrectCommandFormat);
                    if (!PasswordFits(rebootCrc)) return Error(CommandFromMeter.ResultReboot, ErrorCode.IncorrectPassword);
                    RebootCount++;
                    WritePassword = _pendingPassword ?? WritePassword;
                    return _protocol.CommandSuccess(now, CommandFromMeter.ResultReboot);
                case CommandToMeter.SendTransparentData:
                    if (!_protocol.DecodeTransparentData(command, out _, out _, out var destination, out var commands)) return Error(CommandFromMeter.TransparentData, ErrorCode.IncorrectCommandFormat);
                    if (destination == TransparentDestination.Modem)
                    {
                        var texts = commands.Select(c => Encoding.ASCII.GetString(c.Command ?? new byte[0])).ToArray();
                        // A firmware download by URL: the modem answers, then fetches and installs it and restarts.
                        foreach (var url in texts.Where(t => t.StartsWith("AT+QFOTADL=", StringComparison.OrdinalIgnoreCase)))
                        {
                            // The URL is only recorded; nothing is downloaded before the module
                            // goes silent for RestartTime.
                            FirmwareUrls.Add(url.Substring("AT+QFOTADL=".Length).Trim().Trim('"'));
                            System.Threading.Tasks.Task.Delay(200).ContinueWith(_ => Restart());
                        }
                        return _protocol.CommandTransparentData(texts.Select(t => new TransparentAnswer { Answer = Encoding.ASCII.GetBytes(ModemAnswer(t)) }).ToArray());
                    }
                    if (MeterTransparent == null) return Error(CommandFromMeter.TransparentData, ErrorCode.ErrorMeterNoResponse);
                    return _protocol.CommandTransparentData(commands.Select(c => new TransparentAnswer { Answer = MeterTransparent(c.Command) }).ToArray());
                case CommandToMeter.WriteFirmware:
                    if (!_protocol.DecodeWriteFirmware(command, out _, out var firmwareCrc, out var request)) return Error(CommandFromMeter.ResultWriteFirmware, ErrorCode.IncorrectCommandFormat);
                    if (!PasswordFits(firmwareCrc)) return Error(CommandFromMeter.ResultWriteFirmware, ErrorCode.IncorrectPassword);
                    var firmwareAnswer = Firmware.Handle(request);
                    if (request.RequestType == FirmwareRequestType.FU_EXEC_REQ && Firmware.Status == FirmwareReceiveParams.FU_STATE_RSP_Params.DFUStatus.UPGRADE)
                        Restart();
                    return request.AnswerRequired ? _protocol.CommandWriteFirmware(firmwareAnswer) : null;
                default:
                    return Error(CommandFromMeter.None, ErrorCode.UnknownCommand);
            }
        }

        /// <summary>The firmware upload (DFU) the module receives.</summary>
        public FirmwareReceiver Firmware { get; } = new FirmwareReceiver();

        /// <summary>How long a restart (after a firmware update) keeps the module silent.</summary>
        public TimeSpan RestartTime { get; set; } = TimeSpan.FromSeconds(45);
        public int RestartCount { get; private set; }
        public List<string> FirmwareUrls { get; } = new List<string>();

        private void Restart()
        {
            RestartCount++;
            Silent = true;
            System.Threading.Tasks.Task.Delay(RestartTime).ContinueWith(_ => Silent = false);
        }

        private static string ModemAnswer(string atCommand)
        {
            switch (atCommand.Trim().ToUpperInvariant())
            {
                case "AT": return "OK\n";
                // The signal quality is fixed at 23,99 here, whereas a real modem reports what it
                // measures.
                case "AT+CSQ": return "+CSQ: 23,99\n\nOK\n";
                // Registration is always reported as registered on the home network, whatever the
                // link.
                case "AT+CEREG?": return "+CEREG: 0,1\n\nOK\n";
                // Any other command starting with AT gets OK here, while a real modem answers
                // ERROR to commands it does not support.
                default: return atCommand.Trim().StartsWith("AT", StringComparison.OrdinalIgnoreCase) ? "OK\n" : "ERROR\n";
            }
        }

        public void Dispose()
        {
            _stop = true;
            _port.Dispose();
        }
    }
}
