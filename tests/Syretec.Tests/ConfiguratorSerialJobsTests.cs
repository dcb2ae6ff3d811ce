using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LpWanDevice;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Syretec.Tests
{
    /// <summary>The configurator's jobs on a serial connection: the app and the module stand-in on a pty pair.</summary>
    public class ConfiguratorSerialJobsTests : ConfiguratorWebAppTests
    {
        private PtyPair _pty;
        private LpWanModuleStandIn _module;

        protected override string[] Settings => new[]
        {
            "--Connection:KeepAliveInterval=1", "--Connection:AnswerTimeout=1", "--Connection:CountTrySend=1",
            "--Connection:CallbackWaitTimeout=10", "--Connection:Timeout=5", "--Connection:TransparentModeIdleTimeoutWaitAfter=0",
            "--FirmwareUpdate:BaseUrl=" + FirmwareServer.Url, "--FirmwareUpdate:WaitRebootTimeout=10", "--FirmwareUpdate:WaitAfterCommand=4"
        }.Concat(FirmwareServer.ShortModuleUpdate).ToArray();

        public override async Task InitializeAsync()
        {
            // The FirmwareUpdate:BaseUrl setting points here, so this server must be up before the
            // app starts.
            await FirmwareServer.StartAsync();
            _pty = new PtyPair();
            // The module listens on the Device end before the app is told to open the App end.
            _module = LpWanModuleStandIn.Open(_pty.Device);
            // A 3 s restart outlasts that silence.
            _module.RestartTime = System.TimeSpan.FromSeconds(3); // the keep-alive here notices a silence of 2 s
            await base.InitializeAsync();
        }

        public override async Task DisposeAsync()
        {
            // The app stops first so that it is not left reading a closed port.
            await base.DisposeAsync();
            _module.Dispose();
            _pty.Dispose();
        }

        private async Task<HttpResponseMessage> Post(string command, string body)
        {
            return await Http.PostAsync("api/Commands/" + command, new StringContent(body, Encoding.UTF8, "application/json"));
        }

        private async Task PostOk(string command, string body)
        {
            var response = await Post(command, body);
            Assert.True(response.StatusCode == HttpStatusCode.NoContent, command + ": " + await response.Content.ReadAsStringAsync());
        }

        private string ConnectRs485 => "{\"model\":{\"mode\":0,\"port\":\"" + _pty.App + "\"}}";

        [Fact]
        public async Task ConnectReadApplyPasswordModemResetAndClose()
        {
            await PostOk("ConnectCommand", ConnectRs485);
            Assert.True((bool)(await Get("api/Queries/IsConnectedQuery"))["isConnected"]);
            Assert.Equal("00012345", (string)(await Get("api/Queries/StatusQuery"))["deviceInfo"]["serial"]);
            Assert.Equal("41000001", (string)(await Get("api/Queries/MeterStatusQuery?MeterNumber=1"))["serial"]);

            var configuration = await Get("api/Queries/ConfigurationQuery");
            configuration["commonParams"]["timezone"] = 240;
            var apply = new JObject { ["model"] = new JObject { ["configuration"] = configuration, ["password"] = "", ["template"] = new JObject { ["saveAsTemplate"] = true, ["templateName"] = "t" } } };
            await PostOk("ConfigurationApplyCommand", apply.ToString());
            Assert.Equal(240, (int)(await Get("api/Queries/ConfigurationQuery"))["commonParams"]["timezone"]);
            // Each test gets a fresh content root, so the first saved template gets id 1.
            Assert.Equal("t", (string)(await Get("api/Queries/ConfigurationTemplateQuery?Id=1"))["name"]);

            // A model that fails validation is refused before anything is written.
            var invalid = await Post("ConfigurationApplyCommand", "{\"model\":{\"password\":\"\"}}");
            Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);

            // Factory reset further down must then be given "pw1".
            await PostOk("ChangePasswordCommand", "{\"model\":{\"current\":\"\",\"new\":\"pw1\"}}");
            Assert.Equal("pw1", _module.WritePassword);
            // "%2B" is an encoded "+". A bare "+" in the query would be read as a space.
            Assert.Contains("+CSQ", (string)(await Get("api/Queries/ModemCommandQuery?Command=AT%2BCSQ"))["answer"]);
            Assert.Contains("+CEREG", (string)(await Get("api/Queries/ModemStatusQuery"))["registrationStatus"]);

            await PostOk("FactoryResetCommand", "{\"model\":{\"password\":\"pw1\"}}");
            // After the reset, the timezone is back to 180.
            Assert.Equal(180, (int)(await Get("api/Queries/ConfigurationQuery"))["commonParams"]["timezone"]);

            await PostOk("CloseSessionCommand", "{}");
            Assert.False((bool)(await Get("api/Queries/IsConnectedQuery"))["isConnected"]);
        }

        [Fact]
        public async Task OpticalPortConnectSwitchesTheMeterToTransparentMode()
        {
            // The password given as hex stands for the bytes "111111".
            await PostOk("ConnectCommand", "{\"model\":{\"mode\":1,\"port\":\"" + _pty.App + "\",\"meterAddress\":1,\"meterPassword\":\"313131313131\",\"meterPasswordHex\":true,\"transparentModePortNumber\":2}}");
            Assert.Equal(1, _module.TransparentModeCount);
            Assert.True((bool)(await Get("api/Queries/IsConnectedQuery"))["isConnected"]);
            await PostOk("CloseSessionCommand", "{}");

            var wrong = await Post("ConnectCommand", "{\"model\":{\"mode\":1,\"port\":\"" + _pty.App + "\",\"meterAddress\":1,\"meterPassword\":\"000000\",\"transparentModePortNumber\":2}}");
            Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        }

        [Fact]
        public async Task SilentMeterOnOpticalPortLeavesNotConnected()
        {
            await PostOk("ConnectCommand", ConnectRs485);
            // Meter address 5 does not answer. The earlier RS-485 connection is not restored
            // afterwards.
            var silent = await Post("ConnectCommand", "{\"model\":{\"mode\":1,\"port\":\"" + _pty.App + "\",\"meterAddress\":5,\"meterPassword\":\"111111\",\"transparentModePortNumber\":2}}");
            Assert.False(silent.IsSuccessStatusCode);
            Assert.False((bool)(await Get("api/Queries/IsConnectedQuery"))["isConnected"]);
        }

        [Fact]
        public async Task SpodesMeterOnOpticalPortIsSwitchedToTransparentMode()
        {
            await PostOk("ConnectCommand", "{\"model\":{\"mode\":1,\"meterType\":1,\"port\":\"" + _pty.App + "\",\"meterAddress\":1,\"transparentModePortNumber\":2}}");
            // The method call carries the transparent-mode object and its parameters (port 2, 300 s, 15 s).
            Assert.Equal("F0 00 00 01 FF 02 01 2C 0F", DefinitionLibrary.BasicClass.massivByteToString(_module.DlmsMeter.Actions.Single()));
            Assert.True((bool)(await Get("api/Queries/IsConnectedQuery"))["isConnected"]);
        }

        [Fact]
        public async Task AbsentPortGivesTheErrorAnswer()
        {
            var response = await Post("ConnectCommand", "{\"model\":{\"mode\":0,\"port\":\"/dev/no-such-port\"}}");
            Assert.False(response.IsSuccessStatusCode);
            // Error answers carry their messages under the empty key.
            Assert.NotNull(JObject.Parse(await response.Content.ReadAsStringAsync())[""]);
        }

        [Fact]
        public async Task SilentModuleRaisesConnectionLostOnTheHub()
        {
            var hub = new HubConnectionBuilder().WithUrl(Url + "/connectionHub").Build();
            var lost = new TaskCompletionSource<System.Text.Json.JsonElement>();
            hub.On<System.Text.Json.JsonElement>("ConnectionLost", p => lost.TrySetResult(p));
            await hub.StartAsync();
            await PostOk("ConnectCommand", ConnectRs485);

            _module.Silent = true;
            // The 15 s cap makes the test fail instead of hanging. The 1 s keep-alive should
            // notice the silence well before that.
            var done = await Task.WhenAny(lost.Task, Task.Delay(15000));
            Assert.Same(lost.Task, done);
            Assert.Equal(_pty.App, lost.Task.Result.GetProperty("port").GetString());
            Assert.False((bool)(await Get("api/Queries/IsConnectedQuery"))["isConnected"]);
            await hub.DisposeAsync();
        }

        [Fact]
        public async Task FirmwareVersionsAndUpdateByUrl()
        {
            await PostOk("ConnectCommand", ConnectRs485);
            var versions = await Get("api/Queries/FirmwareUpdateQuery");
            Assert.Equal("BC66NBR01A10", (string)versions["os"]["from"]);
            var url = (string)versions["os"]["to"][0]["url"];

            await PostOk("FirmwareUpdateCommand", "{\"model\":{\"url\":\"" + url + "\",\"version\":\"BC66NBR01A11\"}}");
            // The module must be told the URL from versions.json exactly once, and restart once.
            Assert.Equal(new[] { url }, _module.FirmwareUrls);
            Assert.Equal(1, _module.RestartCount);
            Assert.True((bool)(await Get("api/Queries/IsConnectedQuery"))["isConnected"]);
        }

        [Fact]
        public async Task FirmwareFileIsUploadedPageByPage()
        {
            await PostOk("ConnectCommand", ConnectRs485);
            _module.WritePassword = "fw";
            var restarts = _module.RestartCount;
            // i * 7 wraps modulo 256, so the bytes don't repeat with the page offsets.
            var firmware = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();

            var wrong = await Http.PostAsync("api/Commands/FirmwareFileUpdateCommand", FirmwareServer.Upload("bad", firmware));
            Assert.False(wrong.IsSuccessStatusCode);
            Assert.Null(_module.Firmware.File);
            // The next upload starts from a new connection.
            await PostOk("ConnectCommand", ConnectRs485);

            var upload = await Http.PostAsync("api/Commands/FirmwareFileUpdateCommand", FirmwareServer.Upload("fw", firmware));
            Assert.True(upload.IsSuccessStatusCode, await upload.Content.ReadAsStringAsync());
            Assert.Equal(firmware, _module.Firmware.File);
            // 1000 bytes at PageSize 128 make seven full pages and one of 104 bytes, eight in all.
            Assert.Equal(8, _module.Firmware.Pages.Count);
            Assert.Equal(restarts + 1, _module.RestartCount);
            Assert.True((bool)(await Get("api/Queries/IsConnectedQuery"))["isConnected"]);

            // A module whose modem has no firmware file format is refused before anything is sent.
            _module.OsVersion = "BG95M3LAR02A03";
            await PostOk("ConnectCommand", ConnectRs485);
            var unsupported = await Http.PostAsync("api/Commands/FirmwareFileUpdateCommand", FirmwareServer.Upload("fw", new byte[] { 1, 2, 3 }));
            Assert.Contains("BG95M3LAR02A03 is not supported", await unsupported.Content.ReadAsStringAsync());
            Assert.Equal(firmware, _module.Firmware.File);
        }
    }
}
