using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Syretec.Tests
{
    /// <summary>Serves stubs/FirmwareServer (the firmware list) on a loopback port, once for all tests.</summary>
    public static class FirmwareServer
    {
        private static WebApplication _app;
        /// <summary>
        /// Static, so one port is chosen per test run and shared by all classes.
        /// </summary>
        public static readonly string Url = $"http://127.0.0.1:{NiddTests.FreePort()}/firmware/";

        /// <summary>Module firmware update settings with short waits.</summary>
        public static readonly string[] ShortModuleUpdate =
        {
            "--ModuleFirmwareUpdate:BC66:DelayBetweenPagesMs=10", "--ModuleFirmwareUpdate:BC66:WaitAfterExecSeconds=6",
            "--ModuleFirmwareUpdate:BC66:WaitBootSeconds=3", "--ModuleFirmwareUpdate:BC66:PageSize=128", "--ModuleFirmwareUpdate:BC66:CheckStateEvery=3"
        };

        public static async Task StartAsync()
        {
            // Url is a static object shared by every test class, and locking it lets only one app
            // be created. A later caller returns at the null check.
            lock (Url)
            {
                if (_app != null) return;
                var folder = AppContext.BaseDirectory;
                while (!Directory.Exists(Path.Combine(folder, "stubs", "FirmwareServer"))) folder = Path.GetDirectoryName(folder);
                var versions = File.ReadAllText(Path.Combine(folder, "stubs", "FirmwareServer", "versions.json"));
                // The app listens on scheme, host and port only. The route adds the /firmware/
                // path.
                _app = WebApplication.CreateBuilder(new[] { "--urls", new Uri(Url).GetLeftPart(UriPartial.Authority) }).Build();
                _app.MapGet("/firmware/versions.json", () => Results.Text(versions, "application/json"));
            }
            // await cannot sit inside a lock, so the start runs after it.
            await _app.StartAsync();
        }

        public static MultipartFormDataContent Upload(string password, byte[] firmware)
        {
            return new MultipartFormDataContent
            {
                { new StringContent(password), "password" },
                { new ByteArrayContent(firmware), "file", "firmware.bin" }
            };
        }
    }
}
