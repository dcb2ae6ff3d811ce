using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using LpWanDevice;
using Microsoft.Extensions.Options;
using Syretec.Channels;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Services;
using Syretec.Mercury.LpWan.Client;
using Syretec.Mercury.LpWan.Protocol;
using Xunit;

namespace Syretec.Tests
{
    /// <summary>The module's configuration session over a real serial port (a pty) against the module stand-in.</summary>
    public class LpWanSessionTests
    {
        /// <summary>
        /// A single try and short answer timeouts make failures show quickly. callbackWaitTimeout
        /// bounds how long the proxy waits for the module's answer.
        /// </summary>
        private static (DeviceProxyService proxy, Device device) Open(string port, int callbackWaitTimeout = 15)
        {
            var log = new TestLog();
            var proxy = new DeviceProxyService(new EmptyConnectionLostHandler(), Options.Create(new ConnectionOptions { CallbackWaitTimeout = callbackWaitTimeout }), log);
            var @params = new LpWanConfigParams
            {
                Channel = new SerialChannel(port, 9600, Parity.None, 8, StopBits.One, false, false, log),
                AnswerTimeout = 3,
                CountTrySend = 1,
                MaxPackageSize = 100,
                Log = log,
                ConfigCallback = proxy,
                Mode = LpWanConfigMode.None
            };
            // The proxy is also the config callback, so it receives the answers to its own
            // commands.
            return (proxy, new Device(@params, new LpWanConfig(@params)));
        }

        [Fact]
        public async Task ConnectReadWriteRebootAndMeterCommandOverSerialPort()
        {
            using var pty = new PtyPair();
            using var module = LpWanModuleStandIn.Open(pty.Device);
            var (proxy, device) = Open(pty.App);

            var connected = await proxy.ConnectAsync(device, 10);
            Assert.True(connected.IsOk, connected.ErrorMessage);
            var serializer = new ProtocolParamsSerializer();
            var model = serializer.Deserialize(connected.ConfigParams);
            Assert.Equal(180, model.CommonParams.Timezone);

            model.CommonParams.Timezone = -120;
            // An empty password is accepted for module writes.
            var written = await proxy.WriteConfigAsync(device, string.Empty, serializer.Serialize(model));
            Assert.True(written.IsOk, written.ErrorMessage);
            // Reading back shows that the value reached the module, not only the local model.
            var read = await proxy.ReadParamsAsync(device);
            Assert.True(read.IsOk, read.ErrorMessage);
            Assert.Equal(-120, serializer.Deserialize(read.ConfigParams).CommonParams.Timezone);

            var status = await proxy.ReadMeterStatusAsync(device, 1);
            Assert.True(status.IsOk, status.ErrorMessage);
            Assert.Equal("41000001", status.Serial);
            Assert.Equal((byte)1, status.Params.Value.CurrentTariff);

            var rebooted = await proxy.RebootAsync(device, string.Empty);
            Assert.True(rebooted.IsOk, rebooted.ErrorMessage);
            // Only one reboot may reach the module.
            Assert.Equal(1, module.RebootCount);
        }

        [Fact]
        public async Task MeterWritesAreReadBackAndAWrongPasswordIsRefused()
        {
            using var pty = new PtyPair();
            using var module = LpWanModuleStandIn.Open(pty.Device);
            var (proxy, device) = Open(pty.App);
            Assert.True((await proxy.ConnectAsync(device, 10)).IsOk);

            Assert.True((await proxy.WriteMeterPowerLimitAsync(device, 1, string.Empty, 42, null)).IsOk);
            var limit = await proxy.ReadMeterPowerLimitAsync(device, 1);
            // A write with a null duration reads back as 0.
            Assert.Equal(((ushort?)42, (ushort?)0), (limit.Value, limit.Duration));

            Assert.True((await proxy.WriteMeterLoadStateAsync(device, 1, string.Empty, false)).IsOk);
            Assert.False((await proxy.ReadMeterLoadStateAsync(device, 1)).LoadState);

            // The refused write must leave the load state as it was, as the next line checks.
            var refused = await proxy.WriteMeterLoadStateAsync(device, 1, "wrong", true);
            Assert.False(refused.IsOk);
            Assert.False((await proxy.ReadMeterLoadStateAsync(device, 1)).LoadState);

            // A meter number with no meter behind it gets no answer.
            var absent = await proxy.ReadMeterStatusAsync(device, 7);
            Assert.False(absent.IsOk);
        }

        [Fact]
        public async Task SilentDeviceGivesTheTimeoutError()
        {
            using var pty = new PtyPair();
            using var module = LpWanModuleStandIn.Open(pty.Device);
            module.Silent = true;
            // With a wait of 1, the timeout comes quickly, and it comes as an exception rather
            // than a failed result.
            var (proxy, device) = Open(pty.App, callbackWaitTimeout: 1);

            await Assert.ThrowsAsync<DeviceProxyService.CommandTimeoutException>(() => proxy.ConnectAsync(device, 10));
        }
    }
}
