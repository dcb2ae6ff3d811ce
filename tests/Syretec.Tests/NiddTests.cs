using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Options;
using ScefServer;
using Syretec.Channels.Nidd;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Services.Scef;
using Syretec.Mercury.LpWan.Client;
using Xunit;

namespace Syretec.Tests
{
    /// <summary>The SCEF client, the NIDD channel and the notification listener against the SCEF stand-in.</summary>
    public class NiddTests : IAsyncLifetime
    {
        private WebApplication _app;
        protected readonly ScefStandIn Scef = new ScefStandIn();
        protected string BaseUri;

        /// <summary>
        /// The listener stops before returning, so the port is free only at that moment. Two calls
        /// can return the same port if nothing binds it in between, which is why callers take the
        /// next port only after the first one listens.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public async Task InitializeAsync()
        {
            var url = $"http://127.0.0.1:{FreePort()}";
            _app = WebApplication.CreateBuilder(new[] { "--urls", url }).Build();
            Scef.Map(_app);
            await _app.StartAsync();
            BaseUri = url + ScefStandIn.BasePath;
        }

        public async Task DisposeAsync() => await _app.DisposeAsync();

        [Fact]
        public async Task ClientChecksCredentialsAndManagesConfigurations()
        {
            var factory = new ClientFactory(BaseUri);
            // Both a wrong password and an unknown SCS name have to fail the check.
            Assert.False(await factory.CreateClient("user", "wrong").CheckConnectionAsync("scsas"));
            Assert.False(await factory.CreateClient("user", "password").CheckConnectionAsync("other"));

            var client = factory.CreateClient("user", "password");
            Assert.True(await client.CheckConnectionAsync("scsas"));
            await client.CreateConfiguration("scsas", "device-1", new DateTime(2030, 1, 2), "http://127.0.0.1:9/notify");
            var configuration = Assert.Single((await client.GetConfigurationsAsync("scsas")).Configurations);
            // The date is sent as local midnight and comes back as midnight with a Z suffix.
            Assert.Equal(("device-1", "http://127.0.0.1:9/notify", "2030-01-02T00:00:00Z"), (configuration.ExternalId, configuration.NotificationDestination, configuration.Duration));

            await client.DeletConfiguration("scsas", configuration.ConfigId);
            Assert.Empty((await client.GetConfigurationsAsync("scsas")).Configurations);
            // A second delete of the same id has to fail with an HTTP error.
            await Assert.ThrowsAsync<System.Net.Http.HttpRequestException>(() => client.DeletConfiguration("scsas", configuration.ConfigId));
        }

        [Fact]
        public async Task LpWanConfigOverNiddReadsTheModuleConfiguration()
        {
            var notificationUri = $"http://127.0.0.1:{FreePort()}/notify/";
            using var listener = new NotificationsListenerService();
            await listener.StartListenerAsync(new[] { notificationUri });
            var client = new ClientFactory(BaseUri).CreateClient("user", "password");
            // The duration lies ten days ahead so the configuration stays valid during the test.
            await client.CreateConfiguration("scsas", "device-1", DateTime.Today.AddDays(10), notificationUri);
            var configId = (await client.GetConfigurationsAsync("scsas")).Configurations.Single().ConfigId;

            var log = new TestLog();
            var proxy = new DeviceProxyService(new EmptyConnectionLostHandler(), Options.Create(new ConnectionOptions { CallbackWaitTimeout = 15 }), log);
            var @params = new LpWanConfigParams
            {
                Channel = new ConcurrentChannel(BaseUri, "scsas", configId, "user", "password", 5, listener, log),
                AnswerTimeout = 5,
                CountTrySend = 1,
                Log = log,
                ConfigCallback = proxy,
                Mode = LpWanConfigMode.SCEF
            };
            var device = new Device(@params, new LpWanConfig(@params));

            var connected = await proxy.ConnectAsync(device, 10);
            Assert.True(connected.IsOk, connected.ErrorMessage);
            // The module's serial has to arrive through SCEF as part of the connection parameters.
            Assert.Contains(connected.ConfigParams, c => c is Syretec.Mercury.LpWan.Protocol.ConfigCommunicateSerial s && s.SerialNumber == LpWanDevice.LpWanModuleStandIn.ModuleSerial);
            var status = await proxy.ReadMeterStatusAsync(device, 1);
            Assert.Equal("41000001", status.Serial);
        }
    }
}
