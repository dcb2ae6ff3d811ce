using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using GsmModem;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using Syretec.PaD.WebApp.Controllers;
using Syretec.PaD.WebApp.ViewModels;
using Xunit;

namespace Syretec.Tests
{
    /// <summary>
    /// PaD's modem monitoring as the program runs it. The worker only goes on when the settings'
    /// COM port is among SerialPort.GetPortNames(); with /sys/class/tty hidden that lists the
    /// /dev/ttyUSB* names, so the program runs in its own mount namespace, with the GSM port as
    /// /dev/ttyUSB… linked to a pty pair whose other end the GSM modem stand-in serves. It also
    /// runs in its own network namespace: 127.0.0.2 answers there, and 10.99.0.2, behind a veth
    /// that nothing answers on, does not; no packet leaves it. It listens on a Unix socket.
    /// </summary>
    [Collection("PaD")]
    public class PaDModemMonitoringTests : PaDApp
    {
        private readonly PtyPair _pair = new PtyPair();
        private readonly string _comPort = "/dev/ttyUSB" + new Random().Next(100, 999);
        private readonly string _socket = Path.Combine(Path.GetTempPath(), "pad-" + Guid.NewGuid().ToString("N") + ".sock");
        private Process _program;
        private GsmModemStandIn _gsm;

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            File.CreateSymbolicLink(_comPort, _pair.App);
            _gsm = GsmModemStandIn.Open(_pair.Device);
        }

        public override async Task DisposeAsync()
        {
            if (_program != null && !_program.HasExited) _program.Kill(true);
            _pair.Dispose();
            _gsm.Dispose();
            File.Delete(_comPort);
            File.Delete(_socket);
            await base.DisposeAsync();
        }

        private async Task<HubConnection> StartProgram(ConcurrentQueue<string> statuses)
        {
            var network = "ip link set lo up && ip link add v0 type veth peer name v1 && ip addr add 10.99.0.1/24 dev v0 && ip link set v0 up && ip link set v1 up"
                + " && echo 1 > /proc/sys/net/ipv4/neigh/v0/mcast_solicit && echo 100 > /proc/sys/net/ipv4/neigh/v0/retrans_time_ms";
            var start = $"{network} && mount -t tmpfs none /sys/class && exec dotnet {Path.Combine(AppContext.BaseDirectory, "Syretec.PaD.dll")}"
                + $" --contentRoot {ContentRoot} --urls http://unix:{_socket} --environment Development";
            _program = Process.Start(new ProcessStartInfo("unshare", new[] { "-m", "-n", "sh", "-c", start }) { UseShellExecute = false, RedirectStandardOutput = true });
            _program.OutputDataReceived += (s, e) => { };
            _program.BeginOutputReadLine();
            await Until(() => File.Exists(_socket), 30);
            Http = new HttpClient(OverTheSocket()) { BaseAddress = new Uri("http://localhost") };
            var hub = new HubConnectionBuilder().WithUrl("http://localhost/comHubPorts", o =>
            {
                o.Transports = HttpTransportType.LongPolling;
                o.HttpMessageHandlerFactory = _ => OverTheSocket();
            }).Build();
            return await Hub(hub, statuses, "StatusChanged");
        }

        private SocketsHttpHandler OverTheSocket() => new SocketsHttpHandler
        {
            ConnectCallback = async (context, cancel) =>
            {
                var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                await socket.ConnectAsync(new UnixDomainSocketEndPoint(_socket), cancel);
                return new NetworkStream(socket, true);
            }
        };

        private static string Status(ConcurrentQueue<string> statuses, string ip) =>
            statuses.Select(m => JObject.Parse(m.Substring(m.IndexOf(' ') + 1))).Where(d => (string)d["ip"] == ip).Select(d => (string)d["status"]).LastOrDefault();

        [Fact]
        public async Task LiveModemAnswersAndTheDeadOneGetsTheSmsCommandsAndIsDisabled()
        {
            var modems = Controller<ModemsController>();
            var profile = (await Get("odata/Modems/Hw.GetProfiles"))["value"].Single();
            modems.Post(new ModemCreateViewModel { Ip = "127.0.0.2", Comment = "live", MSISDN = "+70000000001", MeterSerial = "1", Enabled = true, ProfileId = (int)profile["id"] });
            modems.Post(new ModemCreateViewModel { Ip = "10.99.0.2", Comment = "dead", MSISDN = "+70000000002", MeterSerial = "2", Enabled = true, ProfileId = (int)profile["id"] });
            modems.UpdateSettings(new ModemsSettingsUpdateViewModel { ComPort = _comPort, PeriodicityMins = 1, AttemptsBeforeDisable = 3, DelayBetweenAttemptsMins = 0, DelayBetweenPingsSecs = 0, DelayBetweenSmsSecs = 10 });
            // Here the port is not listed, so the worker stops before any ping.
            await Task.Delay(6000);
            Assert.All((await Get("odata/Modems"))["value"], m => Assert.Equal("Unknown", (string)m["status"]));
            await StopAsync();

            var statuses = new ConcurrentQueue<string>();
            var hub = await StartProgram(statuses);
            // The first run pings both before the hub is joined: the live one is read back, the dead one's next attempts are pushed.
            await Until(async () => (string)(await Get("odata/Modems"))["value"].Single(m => (string)m["ip"] == "127.0.0.2")["status"] == "Online");
            await Until(() => Status(statuses, "10.99.0.2") == "Offline", 30);
            await Until(() => _gsm.Messages.Length == 2, 30);
            Assert.Equal(new[] { ("+70000000002", (string)profile["command1"]), ("+70000000002", (string)profile["command2"]) }, _gsm.Messages);
            await Until(() => Status(statuses, "10.99.0.2") == "Disabled", 90);
            Assert.Equal(6, _gsm.Messages.Length);
            Assert.All(_gsm.Messages, m => Assert.Equal("+70000000002", m.Number));
            Assert.Equal("Online", (string)(await Get("odata/Modems"))["value"].Single(m => (string)m["ip"] == "127.0.0.2")["status"]);
            await hub.DisposeAsync();
        }
    }
}
