using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json.Linq;
using ScefServer;
using Syretec.LpWan.Configurator.Services.Scef;
using Xunit;

namespace Syretec.Tests
{
    /// <summary>The configurator's SCEF jobs: the app, the SCEF stand-in and the module stand-ins behind it.</summary>
    public class ConfiguratorScefJobsTests : ConfiguratorWebAppTests
    {
        private WebApplication _scef;
        private readonly ScefStandIn _scefStandIn = new ScefStandIn();
        private string _scefUrl;
        /// <summary>
        /// A loopback address on a free port. The tests pass it in Connect and in configurations,
        /// and compare it only as text.
        /// </summary>
        private readonly string _notificationUri = $"http://127.0.0.1:{NiddTests.FreePort()}/notify/";

        /// <summary>
        /// The SCEF base URI is built from _scefUrl, so this is read only after InitializeAsync has
        /// set it.
        /// </summary>
        protected override string[] Settings => new[]
        {
            "--Connection:ScefApiBaseUri=" + _scefUrl + ScefStandIn.BasePath, "--Connection:ScefAnswerTimeout=8", "--Connection:ScefWaitAfterReboot=0"
        }.Concat(FirmwareServer.ShortModuleUpdate).ToArray();

        public override async Task InitializeAsync()
        {
            // The SCEF app must be set up and listening before base.InitializeAsync, which reads
            // Settings and starts the configurator against it.
            _scefUrl = $"http://127.0.0.1:{NiddTests.FreePort()}";
            _scef = WebApplication.CreateBuilder(new[] { "--urls", _scefUrl }).Build();
            _scefStandIn.Map(_scef);
            await _scef.StartAsync();
            await base.InitializeAsync();
        }

        public override async Task DisposeAsync()
        {
            // The configurator stops first, while the SCEF it calls is still up.
            await base.DisposeAsync();
            await _scef.DisposeAsync();
        }

        private Task<HttpResponseMessage> Post(string command, string body) =>
            Http.PostAsync("api/Commands/scef/" + command, new StringContent(body, Encoding.UTF8, "application/json"));

        /// <summary>
        /// Commands answer 204 on success. Any other status fails with the answer body as the
        /// message.
        /// </summary>
        private async Task PostOk(string command, string body)
        {
            var response = await Post(command, body);
            Assert.True(response.StatusCode == HttpStatusCode.NoContent, command + ": " + await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Only the password varies. "password" opens a session and "wrong" is refused.
        /// </summary>
        private string Connect(string password) =>
            "{\"model\":{\"notificationUri\":\"" + _notificationUri + "\",\"scsAsId\":\"scsas\",\"username\":\"user\",\"password\":\"" + password + "\"}}";

        /// <summary>
        /// Opens a session and adds dev-1 and dev-2 with one destination each. The tests expect
        /// exactly these two in devices-state.
        /// </summary>
        private async Task ConnectWithTwoDevices()
        {
            await PostOk("Connect", Connect("password"));
            // This is the expiry as Unix seconds, 30 days ahead: now + 2,592,000.
            var duration = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds();
            foreach (var id in new[] { "dev-1", "dev-2" })
                await PostOk("configuration-add-or-edit", "{\"model\":{\"externalId\":\"" + id + "\",\"duration\":" + duration + ",\"notificationDestinations\":[\"" + _notificationUri + "\"]}}");
        }

        /// <summary>
        /// A JSON fragment spliced into each meter model. It addresses device 1, meter 1, which the
        /// queries read as DeviceId=1&amp;MeterId=1 or MeterNumber=1.
        /// </summary>
        private const string Meter = "\"deviceId\":1,\"meterId\":1";

        [Fact]
        public async Task SessionAndConfigurations()
        {
            var wrong = await Post("Connect", Connect("wrong"));
            Assert.False(wrong.IsSuccessStatusCode);
            Assert.Contains("учётные данные", await wrong.Content.ReadAsStringAsync());

            await ConnectWithTwoDevices();
            Assert.Equal(2, ((JArray)await Get("api/Queries/scef/devices-state")).Count);
            Assert.Equal("scsas", (string)(await Get("api/Queries/scef/connection-params"))["scsAsId"]);
            Assert.Equal(_notificationUri, (string)(await Get("api/Queries/scef/configuration-edit?ExternalId=dev-1"))["notificationDestinations"][0]);

            // A second destination joins dev-1's configuration: it is read, edited and deleted as one.
            var duration = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds();
            Task EditDev1(string destinations) => PostOk("configuration-add-or-edit", "{\"model\":{\"externalId\":\"dev-1\",\"duration\":" + duration + ",\"notificationDestinations\":" + destinations + "}}");
            var twoDestinations = "[\"" + _notificationUri + "\",\"http://127.0.0.1:" + NiddTests.FreePort() + "/other/\"]";
            await EditDev1(twoDestinations);
            Assert.Equal(2, ((JArray)(await Get("api/Queries/scef/configuration-edit?ExternalId=dev-1"))["notificationDestinations"]).Count);
            await EditDev1("[\"" + _notificationUri + "\"]");
            Assert.Single((JArray)(await Get("api/Queries/scef/configuration-edit?ExternalId=dev-1"))["notificationDestinations"]);
            await EditDev1(twoDestinations);

            await PostOk("configuration-delete", "{\"model\":{\"externalId\":\"dev-1\"}}");
            // The list is reread from SCEF. Only dev-2 remains, so deleting dev-1 removed its
            // configuration with both destinations.
            await PostOk("configurations-read", "{}");
            Assert.Equal("dev-2", (string)((JArray)await Get("api/Queries/scef/devices-state")).Single()["externalId"]);

            await PostOk("close-session", "{}");
            // With the session closed, the query fails rather than giving an empty list.
            Assert.False((await Http.GetAsync("api/Queries/scef/devices-state")).IsSuccessStatusCode);
        }

        [Fact]
        public async Task DeviceConfigAndSingleDeviceConnect()
        {
            await ConnectWithTwoDevices();
            await PostOk("device-read-config", "{\"model\":{\"externalId\":\"dev-1\"}}");
            var state = await Get("api/Queries/scef/device-state?ExternalId=dev-1");
            Assert.Equal("00012345", (string)state["serial"]);

            await PostOk("connect-single-mode", "{\"model\":{\"externalId\":\"dev-1\"}}");
            Assert.True((bool)(await Get("api/Queries/IsConnectedQuery"))["isConnected"]);
            // A per-device command on the same device leaves single-device mode its uplink.
            Assert.Equal("41000001", (string)(await Get("api/Queries/MeterStatusQuery?MeterNumber=1"))["serial"]);
            // Reading the meter time on dev-1 must leave meter 1's serial unchanged in
            // single-device mode.
            await PostOk("device-read-meter-time", "{\"model\":{" + Meter + "}}");
            Assert.Equal("41000001", (string)(await Get("api/Queries/MeterStatusQuery?MeterNumber=1"))["serial"]);
        }

        [Fact]
        public async Task MeterEventsAreListedOnceAcrossBlocks()
        {
            await ConnectWithTwoDevices();
            await PostOk("device-read-config", "{\"model\":{\"externalId\":\"dev-1\"}}");
            // Ten events a second apart, then fifty in one second: the blocks of 50 meet inside that second.
            var start = DateTime.UtcNow.Date.AddHours(-3);
            // Event codes 0..59 are unique, so a lost or doubled event shows in the sorted list.
            // Times run start+0..start+9 s, then start+10 s for codes 10..59.
            _scefStandIn.Module("dev-1").Meters[1].Events.AddRange(Enumerable.Range(0, 60).Select(i => new Syretec.Mercury.LpWan.Protocol.EventParams
            {
                EventInfo = new Syretec.Mercury.LpWan.Protocol.EventInfo { JournalType = Syretec.Mercury.LpWan.Protocol.JournalType.PowerSupply, EventCode = (byte)i },
                Time = start.AddSeconds(Math.Min(i, 10))
            }));
            // The window starts one second before the first event and spans 60 s, so all 60 events
            // fall inside it.
            var from = new DateTimeOffset(start).ToUnixTimeSeconds() - 1;
            var events = (JArray)(await Get("api/Queries/scef/meter-events?DeviceId=1&MeterId=1&JournalType=3&DateFrom=" + from + "&DateTo=" + (from + 60)))["events"]["value"];
            // Each code must appear exactly once, even where the blocks overlap inside the shared
            // second.
            Assert.Equal(Enumerable.Range(0, 60), events.Select(e => (int)e["ec"]).OrderBy(c => c));
        }

        [Fact]
        public async Task MeterReadsAreStoredAndWritesReadBack()
        {
            await ConnectWithTwoDevices();
            await PostOk("device-read-config", "{\"model\":{\"externalId\":\"dev-1\"}}");
            // A meter known from one read answers the queries of what was not read yet with no values.
            await PostOk("device-read-meter-load-state", "{\"model\":{" + Meter + "}}");
            foreach (var (query, section) in new[] { ("meter-instant-values?", "instants"), ("meter-passport?", "passport"), ("meter-energy?Slice=BalancePp&", "energy") })
            {
                var unread = await Get("api/Queries/scef/" + query + "DeviceId=1&MeterId=1");
                Assert.Equal(("41000001", JTokenType.Null), ((string)unread["serial"], unread[section].Type));
            }
            foreach (var kind in new[] { "instant-values", "time", "load-state", "power-limit", "tariff-schedule", "passport" })
                await PostOk("device-read-meter-" + kind, "{\"model\":{" + Meter + "}}");
            await PostOk("device-read-meter-energy", "{\"model\":{" + Meter + ",\"slice\":0}}");
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The profile is read over the last two hours (7200 s). The query further down uses
            // the same window.
            await PostOk("device-read-meter-power-profile", "{\"model\":{" + Meter + ",\"dateFrom\":" + (now - 7200) + ",\"dateTo\":" + now + "}}");

            var data = (JArray)await Get("api/Queries/scef/device-meters-data?DeviceId=1");
            var meter = data[0];
            Assert.Equal("41000001", (string)meter["serial"]);
            Assert.Equal(230.1, (double)meter["instants"]["values"]["data"]["u1"]);
            Assert.Equal(15, (int)meter["loadControl"]["powerLimit"]["value"]);
            Assert.NotNull(meter["energy"]);
            Assert.NotEmpty((JArray)(await Get("api/Queries/scef/meter-power-profile?DeviceId=1&MeterId=1&DateFrom=" + (now - 7200) + "&DateTo=" + now))["powerProfile"]["values"]);
            Assert.NotNull(await Get("api/Queries/scef/meter-passport?DeviceId=1&MeterId=1"));
            Assert.Equal(230.1, (double)(await Get("api/Queries/scef/meter-instant-values?DeviceId=1&MeterId=1"))["instants"]["values"]["data"]["u1"]);
            Assert.NotNull(await Get("api/Queries/scef/meter-events?DeviceId=1&MeterId=1&DateFrom=" + (now - 86400) + "&DateTo=" + now));

            await PostOk("device-write-meter-load-state", "{\"model\":{" + Meter + ",\"password\":\"\",\"value\":false}}");
            await PostOk("device-write-meter-power-limit", "{\"model\":{" + Meter + ",\"password\":\"\",\"value\":20,\"duration\":10}}");
            await PostOk("device-write-meter-time", "{\"model\":{" + Meter + ",\"password\":\"\",\"timeUtc\":" + (now + 3600) + "}}");
            await PostOk("device-write-meter-tariff-schedule", "{\"model\":{" + Meter + ",\"password\":\"\",\"seasons\":[{\"month\":1,\"day\":1,\"weekId\":1}],"
                + "\"weeks\":[{\"weekId\":1,\"dayIds\":[1,1,1,1,1,2,2]}],\"days\":[{\"dayId\":1,\"hour\":8,\"minute\":0},{\"dayId\":2,\"hour\":0,\"minute\":0}],\"specialDays\":[]}}");
            var control = (await Get("api/Queries/scef/meter-load-control?DeviceId=1&MeterId=1"))["loadControl"];
            Assert.False((bool)control["loadState"]["value"]);
            Assert.Equal((20, 10), ((int)control["powerLimit"]["value"], (int)control["powerLimit"]["duration"]));
            // The week's day ids are 1,1,1,1,1,2,2, so the seventh entry, at index 6, must read
            // back as 2.
            Assert.Equal(2, (int)(await Get("api/Queries/scef/meter-tariff-schedule?DeviceId=1&MeterId=1"))["tariffSchedule"]["value"]["weeks"][0]["dayIds"][6]);

            // A write its model's validation refuses reaches no meter.
            var refused = await Post("device-write-meter-power-limit", "{\"model\":{" + Meter + ",\"password\":\"\"}}");
            // The model lacks value and duration, so it is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        }

        [Fact]
        public async Task FirmwareBatchUpdateReportsEachDeviceOnTheHub()
        {
            await ConnectWithTwoDevices();
            // After its upload, dev-1 restarts and answers again after 3 s.
            _scefStandIn.Module("dev-1").RestartTime = TimeSpan.FromSeconds(3);
            await PostOk("device-read-config", "{\"model\":{\"externalId\":\"dev-1\"}}");
            // This matches the "fw" password sent in the upload form.
            _scefStandIn.Module("dev-1").WritePassword = "fw";
            // The hub handler runs on another thread while the test reads, so the queue must be
            // concurrent.
            var progress = new System.Collections.Concurrent.ConcurrentQueue<System.Text.Json.JsonElement>();
            var hub = new HubConnectionBuilder().WithUrl(Url + "/scefDeviceProgressHub").Build();
            hub.On<System.Text.Json.JsonElement>("Changed", p => progress.Enqueue(p));
            // The hub is started before the batch so that no progress message is missed.
            await hub.StartAsync();

            var firmware = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            var form = FirmwareServer.Upload("fw", firmware);
            form.Add(new StringContent("dev-1"), "externalIds");
            form.Add(new StringContent("dev-2"), "externalIds");
            var response = await Http.PostAsync("api/Commands/scef/firmware-batch-update", form);
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            // The request can return before the last Changed messages reach this client. The pause
            // gives them time to arrive.
            await Task.Delay(500);

            Assert.Equal(firmware, _scefStandIn.Module("dev-1").Firmware.File);
            // This is the status of the latest message for an id, as the enum's int text, for
            // example "2" for a value of 2. It throws if no message came for that id.
            string Last(string id) => progress.Last(p => p.GetProperty("externalId").GetString() == id).GetProperty("status").ToString();
            // dev-2 never had its configuration read, so it alone ends in an error.
            Assert.Equal(((int)DeviceProgressStatus.Completed).ToString(), Last("dev-1"));
            Assert.Equal(((int)DeviceProgressStatus.Error).ToString(), Last("dev-2"));
            await hub.DisposeAsync();
        }

        private async Task<HttpResponseMessage> Import(byte[] workbook)
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(workbook), "file", "configurations.xlsx" } };
            return await Http.PostAsync("api/Commands/scef/configurations-import-file", form);
        }

        [Fact]
        public async Task ConfigurationsImportExportAndTemplate()
        {
            await PostOk("Connect", Connect("password"));
            // The expiry is UTC text in whole seconds. The export is compared to it as text, so
            // the format must come back unchanged.
            var duration = DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-ddTHH:mm:ssZ");
            // Fills the served template from row 2, below the header. Columns 1 to 3 hold
            // externalId, destination and expiry, so each row needs three values.
            byte[] Fill(params string[][] rows)
            {
                using var template = new ClosedXML.Excel.XLWorkbook(new System.IO.MemoryStream(Http.GetByteArrayAsync("api/Queries/scef/configurations-import-template-file").Result));
                var sheet = template.Worksheets.First();
                for (int r = 0; r < rows.Length; r++)
                    for (int c = 0; c < 3; c++) sheet.Cell(r + 2, c + 1).Value = rows[r][c];
                var ms = new System.IO.MemoryStream();
                template.SaveAs(ms);
                return ms.ToArray();
            }

            var import = await Import(Fill(new[] { "dev-1", _notificationUri, duration }, new[] { "dev-2", _notificationUri, duration }));
            Assert.True(import.IsSuccessStatusCode, await import.Content.ReadAsStringAsync());
            Assert.Equal(2, ((JArray)await Get("api/Queries/scef/devices-state")).Count);

            using (var export = new ClosedXML.Excel.XLWorkbook(new System.IO.MemoryStream(await Http.GetByteArrayAsync("api/Queries/scef/configurations-file"))))
            {
                // Skip(1) drops the header row. Rows are sorted by id, so the export's row order
                // doesn't matter.
                var rows = export.Worksheets.First().RowsUsed().Skip(1).Select(r => (r.Cell(1).GetString(), r.Cell(2).GetString(), r.Cell(3).GetString())).OrderBy(r => r.Item1);
                Assert.Equal(new[] { ("dev-1", _notificationUri, duration), ("dev-2", _notificationUri, duration) }, rows);
            }

            // A row without a notification destination is refused and nothing changes.
            var bad = await Import(Fill(new[] { "dev-3", "", duration }));
            Assert.False(bad.IsSuccessStatusCode);
            // The list is reread from SCEF. Still having two devices shows the refused file added
            // nothing.
            await PostOk("configurations-read", "{}");
            Assert.Equal(2, ((JArray)await Get("api/Queries/scef/devices-state")).Count);
        }
    }
}
