using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Syretec.PaD.WebApp.Controllers;
using Syretec.PaD.WebApp.ViewModels;
using Syretec.ServerRouter.Description;
using Xunit;

namespace Syretec.Tests
{
    /// <summary>
    /// The PaD tests run one at a time, after the others: their waits stalled when the serial
    /// tests held the pool's threads beside them.
    /// </summary>
    [CollectionDefinition("PaD", DisableParallelization = true)]
    public class PaDCollection
    {
        // The serial tests' channels keep pool threads waiting; on two cores the pool grows too
        // slowly for what runs after them, so it starts with more.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void MorePoolThreads() => System.Threading.ThreadPool.SetMinThreads(200, 200);
    }

    /// <summary>PaD (012) as its Program and Startup build it, on loopback, with a copy of its settings and Files.</summary>
    public abstract class PaDApp : IAsyncLifetime
    {
        private IWebHost _host;
        private WebApplication _versionServer;
        /// <summary>
        /// Each instance gets its own content root, deleted in DisposeAsync.
        /// </summary>
        protected readonly string ContentRoot = Path.Combine(Path.GetTempPath(), "pad-" + Guid.NewGuid().ToString("N"));
        protected HttpClient Http;
        protected string Url;

        protected T Service<T>() => _host.Services.GetRequiredService<T>();

        /// <summary>
        /// A controller as MVC builds it for one request. The write actions sit behind the
        /// GrantedUsersOnly policy, whose claim name is a hidden string, so they are called here
        /// past that policy.
        /// </summary>
        protected T Controller<T>() => ActivatorUtilities.CreateInstance<T>(_host.Services.CreateScope().ServiceProvider);

        /// <summary>
        /// The port number and the type's integer value are passed as strings, as the view model
        /// takes them.
        /// </summary>
        protected void CreatePort(int port, R2ClientType type) =>
            Controller<ExternalPortsController>().Post(new ExternalPortCreateViewModel { PortNumber = port.ToString(), ClientType = ((int)type).ToString() });

        protected void CreateClient(string serial, int local, int external, string @params = null) =>
            Controller<ClientsController>().Post(new ClientCreateViewModel { Name = "Meter " + serial, SerialNumber = serial, LocalPort = local.ToString(), ExternalPortNumber = external.ToString(), Params = @params });

        public virtual async Task InitializeAsync()
        {
            var repository = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repository, "012_Syretec"))) repository = Path.GetDirectoryName(repository);
            File.Copy(Path.Combine(repository, "012_Syretec", "appsettings.json"), Path.Combine(Directory.CreateDirectory(ContentRoot).FullName, "appsettings.json"));
            foreach (var file in Directory.GetFiles(Path.Combine(repository, "012_Syretec", "Files"), "*", SearchOption.AllDirectories))
            {
                // Paths stay relative to 012_Syretec, so the files land under ContentRoot/Files as
                // the app expects.
                var target = Path.Combine(ContentRoot, Path.GetRelativePath(Path.Combine(repository, "012_Syretec"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // The app checks its version against this local server, not a remote one; the test's
            // expected values depend on this stub file.
            var version = File.ReadAllText(Path.Combine(repository, "stubs", "PaDVersionServer", "version.json"));
            var versionUrl = $"http://127.0.0.1:{NiddTests.FreePort()}";
            _versionServer = WebApplication.CreateBuilder(new[] { "--urls", versionUrl }).Build();
            _versionServer.MapGet("/PaDVersionServer/version.json", () => Results.Text(version, "application/json"));
            await _versionServer.StartAsync();
            Url = $"http://127.0.0.1:{NiddTests.FreePort()}";
            Http = new HttpClient { BaseAddress = new Uri(Url) };
            // Command-line settings override appsettings.json, so this URL replaces the one in the
            // copied settings.
            await StartAsync($"--VersionCheckOptions:Url={versionUrl}/PaDVersionServer/version.json");
        }

        private string[] _settings;
        protected string Environment = "Development";

        protected async Task StartAsync(params string[] settings)
        {
            // With no arguments, a restart reuses the earlier settings, including the version URL.
            _settings = settings.Length > 0 ? settings : _settings;
            // Environment is read at each start, so a test can change it before restarting.
            _host = Syretec.PaD.WebApp2.Program.CreateHostBuilder(new[] { "--urls", Url, "--contentRoot", ContentRoot, "--environment", Environment }.Concat(_settings).ToArray()).Build();
            await _host.StartAsync();
        }

        protected async Task StopAsync()
        {
            // Safe to call twice: the host is set to null after the first stop.
            if (_host == null) return;
            _host.Services.GetRequiredService<ClientRegistry.IClientRegistry>().Clear();
            await _host.StopAsync();
            _host.Dispose();
            _host = null;
        }

        public virtual async Task DisposeAsync()
        {
            await StopAsync();
            await _versionServer.StopAsync();
            // The directory is deleted only after the host has stopped using it as its content
            // root.
            Directory.Delete(ContentRoot, true);
        }

        protected async Task<JToken> Get(string path)
        {
            var response = await Http.GetAsync(path);
            // Every read through this helper has to return 200.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        protected async Task<HubConnection> Hub(string path, ConcurrentQueue<string> messages, params string[] names) =>
            await Hub(new HubConnectionBuilder().WithUrl(Url + path).Build(), messages, names);

        protected static async Task<HubConnection> Hub(HubConnection hub, ConcurrentQueue<string> messages, params string[] names)
        {
            // Each message is prefixed with its handler name and a space, which Status splits on.
            foreach (var name in names) hub.On<string>(name, m => messages.Enqueue(name + " " + m));
            await hub.StartAsync();
            return hub;
        }

        protected static Task Until(Func<bool> condition, int seconds = 15) => Until(() => Task.FromResult(condition()), seconds);

        protected static async Task Until(Func<Task<bool>> condition, int seconds = 15)
        {
            // The condition is checked before the first delay. Only the delays count toward the
            // limit: 15 s in 50 ms steps by default.
            for (var waited = 0; !await condition(); waited += 50)
            {
                Assert.True(waited < seconds * 1000, "condition not met in time");
                await Task.Delay(50);
            }
        }
    }

    [Collection("PaD")]
    public class PaDWebAppTests : PaDApp
    {
        [Fact]
        public async Task LoginAnswersTheAdminPasswordAndWritesStopAtTheHiddenClaim()
        {
            // The admin password comes from the copied settings.
            var login = await Http.PostAsync("api/Auth/login", new StringContent("{\"password\":\"admin\"}", Encoding.UTF8, "application/json"));
            var auth = JObject.Parse(await login.Content.ReadAsStringAsync());
            Assert.True((bool)auth["result"]);
            Assert.Equal("Administrator", (string)auth["roles"][0]);

            var wrong = await Http.PostAsync("api/Auth/login", new StringContent("{\"password\":\"guess\"}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);

            var create = new HttpRequestMessage(HttpMethod.Post, "odata/ExternalPorts") { Content = new StringContent("{\"portNumber\":\"7001\",\"clientType\":\"3\"}", Encoding.UTF8, "application/json") };
            create.Headers.Add("X-Api-Key", (string)auth["token"]);
            // A valid token is not enough for a write; it is refused with 403, and the next line
            // shows nothing was created.
            Assert.Equal(HttpStatusCode.Forbidden, (await Http.SendAsync(create)).StatusCode);
            Assert.Empty((JArray)(await Get("odata/ExternalPorts"))["value"]);
        }

        [Fact]
        public async Task PortsAndClientsAreCreatedListedAndDeletedWithEachChangePushed()
        {
            var messages = new ConcurrentQueue<string>();
            var hub = await Hub("/comHub", messages, "ClientChanged", "ConnectedClientsChanged");
            int external = NiddTests.FreePort();
            CreatePort(external, R2ClientType.ТЕЛЕОФИСWRX);
            // Taken once the external port listens, so the two differ.
            int local = NiddTests.FreePort();
            CreateClient("1001", local, external);
            var port = (await Get($"odata/ExternalPorts({external})?$expand=clients"))["clients"].Single();
            Assert.Equal(("1001", local), ((string)port["serialNumber"], (int)port["localPort"]));
            // The client counts as disconnected because no device has come on the port.
            Assert.Equal(1, (int)(await Get($"odata/ExternalPorts({external})/Hw.GetClientsCount"))["disconnectedClientsCount"]);
            await Until(() => messages.Any(m => m.StartsWith("ConnectedClientsChanged")));

            // Refused: a second port with the same number, a second 1001 on the same port, a
            // client on a port never created, and port 0.
            Assert.Throws<App.Logging.LogWriter>(() => CreatePort(external, R2ClientType.ТЕЛЕОФИСWRX));
            Assert.Throws<App.Profiles.ProfileLoader>(() => CreateClient("1001", NiddTests.FreePort(), external));
            Assert.Throws<App.Messaging2.MessageQueue>(() => CreateClient("1003", NiddTests.FreePort(), NiddTests.FreePort()));
            Assert.Throws<ModelValidation.ModelStateException>(() => CreatePort(0, R2ClientType.DIRECT));

            // Moving the client to another local port closes the old listener and opens the new one.
            var moved = NiddTests.FreePort();
            // A client is addressed by its current local port.
            Controller<ClientsController>().Put(local, new ClientUpdateViewModel { Name = "Meter 1", SerialNumber = "1001", LocalPort = moved.ToString() });
            Assert.Equal(moved, (int)(await Get("odata/Clients"))["value"].Single()["localPort"]);
            // Connecting to the old local port has to fail, as nothing listens there any more.
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, local));
            using (var polling = new TcpClient()) polling.Connect(IPAddress.Loopback, moved);

            // The freed local port can be used by a new client.
            CreateClient("1002", local, external);
            Controller<ClientsController>().Delete(local);
            // Both the single delete and the batch delete close their clients' listeners.
            Controller<ClientsController>().DeleteBatch(new ClientDeleteBatchViewModel { LocalPorts = new[] { moved } });
            Assert.Empty((JArray)(await Get("odata/Clients"))["value"]);
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, moved));
            Controller<ExternalPortsController>().Delete(external);
            Assert.Empty((JArray)(await Get("odata/ExternalPorts"))["value"]);
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, external));
            await hub.DisposeAsync();
        }

        [Fact]
        public async Task TrialLimitRefusesAThirdCountedPortButNotAnUncountedOne()
        {
            CreatePort(NiddTests.FreePort(), R2ClientType.DIRECT);
            // The first two ports count toward the trial limit, so a third counted type is
            // refused.
            CreatePort(NiddTests.FreePort(), R2ClientType.Taipit);
            var refused = NiddTests.FreePort();
            Assert.Throws<App.Mapping.FieldMapper>(() => CreatePort(refused, R2ClientType.CENC));
            // R2 is accepted past the limit, so the list holds three ports.
            CreatePort(NiddTests.FreePort(), R2ClientType.R2);
            Assert.Equal(3, ((JArray)(await Get("odata/ExternalPorts"))["value"]).Count);
            // A refused port never listens.
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, refused));
        }

        [Fact]
        public async Task StoredPortsAndClientsAreLoadedBackAfterARestart()
        {
            int external = NiddTests.FreePort();
            CreatePort(external, R2ClientType.SprutNet);
            // Taken once the external port listens, so the two differ.
            int local = NiddTests.FreePort();
            CreateClient("77", local, external);
            await StopAsync();
            // After the stop, nothing listens on the external port.
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, external));

            // Started again in an environment that is neither Development nor Production.
            Environment = "Staging";
            // No arguments, so the earlier settings are reused.
            await StartAsync();
            var port = (await Get($"odata/ExternalPorts({external})?$expand=clients"))["clients"].Single();
            Assert.Equal(("77", local), ((string)port["serialNumber"], (int)port["localPort"]));
            using var listener = new TcpClient();
            listener.Connect(IPAddress.Loopback, external);
            using var polling = new TcpClient();
            polling.Connect(IPAddress.Loopback, local);
        }

        [Fact]
        public async Task ModemsSettingsAggregatesAndComPortsAreServed()
        {
            // The copied Files hold exactly one modem profile.
            var profile = (int)(await Get("odata/Modems/Hw.GetProfiles"))["value"].Single()["id"];
            var modems = Controller<ModemsController>();
            modems.Post(new ModemCreateViewModel { Ip = "127.0.0.2", Comment = "Substation", MSISDN = "+70000000002", MeterSerial = "555", Enabled = true, ProfileId = profile });
            var id = (int)(await Get("odata/Modems"))["value"].Single()["id"];
            modems.Put(id, new ModemUpdateViewModel { Ip = "127.0.0.3", Comment = "Substation 2", MSISDN = "+70000000002", MeterSerial = "555", Enabled = false, ProfileId = profile });
            var listed = (await Get("odata/Modems"))["value"].Single();
            Assert.Equal(("127.0.0.3", "Substation 2", false), ((string)listed["ip"], (string)listed["comment"], (bool)listed["enabled"]));
            Assert.Equal(1, (int)(await Get("odata/Modems/Hw.GetAggr"))["value"].Single()["count"]);
            Assert.Throws<ModelValidation.ModelStateException>(() => modems.Post(new ModemCreateViewModel { Ip = "not an address", Enabled = true, ProfileId = profile }));
            // No modem has id+1, since only one has been created.
            Assert.Throws<Bootstrap2.InstanceHolder>(() => modems.Put(id + 1, new ModemUpdateViewModel { Ip = "127.0.0.4", Comment = "x", MSISDN = "1", MeterSerial = "1", Enabled = true, ProfileId = profile }));

            modems.UpdateSettings(new ModemsSettingsUpdateViewModel { ComPort = "/dev/ttyS7", PeriodicityMins = 1, AttemptsBeforeDisable = 3, DelayBetweenAttemptsMins = 1, DelayBetweenPingsSecs = 1, DelayBetweenSmsSecs = 10 });
            var settings = (await Get("odata/Modems/Hw.GetSettings"))["value"].Single();
            Assert.Equal(("/dev/ttyS7", 3), ((string)settings["comPort"], (int)settings["attemptsBeforeDisable"]));
            Assert.IsType<JArray>((await Get("odata/Modems/Hw.GetComPorts"))["value"]);

            modems.Post(new ModemCreateViewModel { Ip = "127.0.0.5", Comment = "Second", MSISDN = "+70000000005", MeterSerial = "556", Enabled = true, ProfileId = profile });
            modems.Delete(id);
            // After the delete, the second modem is the only one left.
            modems.DeleteBatch(new ModemDeleteBatchViewModel { Ids = new[] { (int)(await Get("odata/Modems"))["value"].Single()["id"] } });
            Assert.Empty((JArray)(await Get("odata/Modems"))["value"]);
        }

        [Fact]
        public async Task VersionIsCheckedAgainstTheVersionServer()
        {
            var check = await Get("api/Versions/Check");
            // These values depend on the stub version.json compared with the app's own version.
            Assert.Equal(("1.1.0", true), ((string)check["version"], (bool)check["needUpdate"]));
            Assert.Contains((string)(await Get("odata/ExternalPorts/Hw.GetClientTypes"))["value"][0]["enumName"], Enum.GetNames(typeof(R2ClientType)));
            Assert.Equal("R2", (string)(await Get("odata/Clients/Hw.GetR2Profiles"))["value"][0]["title"]);
        }
    }
}
