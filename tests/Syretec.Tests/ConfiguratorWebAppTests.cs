/*
 * Starts the configurator web app through its own CreateWebHostBuilder on a free loopback port,
 * with a new temporary content root, and checks its query, command and hub endpoints over plain
 * HTTP. xUnit makes a new instance for each test and runs InitializeAsync before it and
 * DisposeAsync after it, so every test gets its own host, client and folder. Subclasses add
 * command-line arguments through Settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Serialization;
using Xunit;

namespace Syretec.Tests
{
    /// <summary>The configurator web app as its Program and Startup build it, on a loopback port.</summary>
    public class ConfiguratorWebAppTests : IAsyncLifetime
    {
        private IWebHost _host;
        /// <summary>
        /// A new GUID per instance keeps each test's content root apart, so template files written
        /// by one test are never seen by another.
        /// </summary>
        private readonly string _contentRoot = Path.Combine(Path.GetTempPath(), "configurator-" + Guid.NewGuid().ToString("N"));
        protected HttpClient Http;

        protected string Url;

        /// <summary>Settings given on the command line, as a user would start the app.</summary>
        protected virtual string[] Settings => new string[0];

        /// <summary>
        /// The folder has to exist before the host is built, because its path is passed as the
        /// content root.
        /// </summary>
        public virtual async Task InitializeAsync()
        {
            Directory.CreateDirectory(_contentRoot);
            var url = Url = $"http://127.0.0.1:{NiddTests.FreePort()}";
            // Settings come after the fixed arguments; the Development environment and the content
            // root are always given here.
            _host = Syretec.LpWan.Configurator.Program.CreateWebHostBuilder(new[] { "--urls", url, "--contentRoot", _contentRoot, "--environment", "Development" }.Concat(Settings).ToArray()).Build();
            await _host.StartAsync();
            Http = new HttpClient { BaseAddress = new Uri(url) };
        }

        public virtual async Task DisposeAsync()
        {
            // Disconnected, the device's keep-alive stops polling the port, which closes after the test.
            _host.Services.GetService<Syretec.LpWan.Configurator.Services.IDeviceFactory>().Destroy();
            // The host is stopped before it is disposed, and the folder is deleted only after
            // both.
            await _host.StopAsync();
            _host.Dispose();
            Directory.Delete(_contentRoot, true);
        }

        /// <summary>
        /// The status is checked before parsing, so a failing endpoint shows as a status mismatch
        /// and not as a JSON parse error.
        /// </summary>
        protected async Task<JToken> Get(string path)
        {
            var response = await Http.GetAsync(path);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task LookupsConnectionStateAndHubAnswer()
        {
            var timezones = (JArray)await Get("api/Queries/ValueTextQuery?List=Timezones");
            Assert.Contains(timezones, t => (int)t["value"] == 180);
            var journals = (JArray)await Get("api/Queries/JournalTypesQuery");
            Assert.Contains(journals, j => (string)j["text"] == "Voltage");
            // No device has been connected in this host, so the connection query reports false.
            Assert.False((bool)(await Get("api/Queries/IsConnectedQuery"))["isConnected"]);

            // A negotiate answer with a connectionId shows that the hub is mapped at connectionHub
            // and accepts clients.
            var negotiate = await Http.PostAsync("connectionHub/negotiate?negotiateVersion=1", new StringContent(string.Empty));
            Assert.Equal(HttpStatusCode.OK, negotiate.StatusCode);
            Assert.NotNull(JToken.Parse(await negotiate.Content.ReadAsStringAsync())["connectionId"]);
        }

        [Fact]
        public async Task SavedTemplateIsReadAndDeletedAndAnUnknownOneIsRefused()
        {
            // Templates are read from Data/Templates under the content root, one JSON file per
            // template.
            var folder = Path.Combine(_contentRoot, "Data", "Templates");
            Directory.CreateDirectory(folder);
            var template = new ConfigurationTemplate("Night tariff", new ConfigurationModel { CommonParams = new CommonParams { Timezone = 180 } });
            // The template is written with the app's own serializer, so the file has the format
            // the query reads back.
            File.WriteAllText(Path.Combine(folder, "3.json"), new JsonSerializationService<ConfigurationTemplate>().Serialize(template));

            var read = await Get("api/Queries/ConfigurationTemplateQuery?Id=3");
            // The template was built without an id, yet the read gives 3, so the id comes from the
            // file name 3.json.
            Assert.Equal(("Night tariff", 3, 180), ((string)read["name"], (int)read["id"], (int)read["model"]["commonParams"]["timezone"]));

            // The delete command takes a JSON body with the id and answers 204 No Content once the
            // file is removed.
            var delete = await Http.PostAsync("api/Commands/ConfigurationTemplateDeleteCommand", new StringContent("{\"id\":3}", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.NoContent, delete.StatusCode);
            Assert.False(File.Exists(Path.Combine(folder, "3.json")));

            var unknown = await Http.GetAsync("api/Queries/ConfigurationTemplateQuery?Id=3");
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
            // The validation error sits under the empty key, and its first message names the
            // missing id.
            Assert.Contains("3", (string)JObject.Parse(await unknown.Content.ReadAsStringAsync())[""][0]);
        }
    }
}
