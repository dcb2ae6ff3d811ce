/*
 * Checks the router's loopback bridging between simulated devices on an external port and polling
 * clients on a local port, using the base class's Hub, CreatePort, CreateClient, Until and Get
 * helpers. Each test first sets up a port and usually a client, then opens a Device that sends its
 * type's handshake through Identify. After that it wraps payloads with Frame and checks what
 * arrives on the other side. Client status comes from two places: the hub's ClientChanged
 * messages, read by Status, and the odata/Clients listing, read by Client.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Syretec.PaD.WebApp.Controllers;
using Syretec.PaD.WebApp.ViewModels;
using Syretec.ServerRouter;
using Syretec.ServerRouter.Description;
using Xunit;

namespace Syretec.Tests
{
    /// <summary>
    /// PaD's router on loopback: small device scripts made from each client type's handshake
    /// connect to the external port, and a polling client to the local port.
    /// </summary>
    [Collection("PaD")]
    public class PaDRouterTests : PaDApp
    {
        /// <summary>A device: its socket and everything it has received.</summary>
        private sealed class Device : IDisposable
        {
            public readonly TcpClient Client = new TcpClient();
            /// <summary>
            /// Holds everything received across all Read calls, so an expected text can match bytes
            /// that arrived during an earlier read.
            /// </summary>
            private readonly StringBuilder _received = new StringBuilder();
            /// <summary>
            /// Set to the bytes gathered by the most recent successful Read only.
            /// </summary>
            public byte[] LastRead = new byte[0];

            public Device(int port) => Client.Connect(IPAddress.Loopback, port);

            public void Send(byte[] data) => Client.GetStream().Write(data);
            public void Send(string text) => Send(Encoding.ASCII.GetBytes(text));

            /// <summary>Reads until at least count bytes have come in one go or the text seen so far holds expected.</summary>
            public async Task<byte[]> Read(int count = 1, string expected = null)
            {
                var buffer = new byte[4096];
                var all = new System.Collections.Generic.List<byte>();
                var stream = Client.GetStream();
                // Polls every 20 ms and adds 20 to waited per pass, so the give-up point is about
                // 1500 passes, plus the time spent reading.
                for (var waited = 0; waited < 30000; waited += 20)
                {
                    while (stream.DataAvailable)
                    {
                        var n = stream.Read(buffer, 0, buffer.Length);
                        all.AddRange(buffer.Take(n));
                        // Latin1 maps each byte to exactly one char, so raw byte patterns such as
                        // heartbeat frames can be searched for as strings.
                        _received.Append(Encoding.Latin1.GetString(buffer, 0, n));
                    }
                    // count is checked against this call's bytes only, while expected is checked
                    // against the whole history.
                    if (expected == null ? all.Count >= count : _received.ToString().Contains(expected)) return LastRead = all.ToArray();
                    await Task.Delay(20);
                }
                throw new TimeoutException($"device got {_received.Length} bytes, not {expected ?? count.ToString()}");
            }

            public void Dispose() => Client.Dispose();
        }

        private static byte[] Cenc(byte code, uint address, byte[] data)
        {
            // The address is split most significant byte first, so 0x0A000005 becomes 0A 00 00 05.
            // For the 4-byte "ping" this builds a 9-byte header plus the 4 data bytes.
            var frame = new byte[] { 0x01, code, (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address, 0, 0, (byte)data.Length }.Concat(data).ToList();
            // Appends the XOR of every byte before it, giving 14 bytes for "ping".
            frame.Add(frame.Aggregate((byte)0, (x, b) => (byte)(x ^ b)));
            return frame.ToArray();
        }

        private static byte[] Usd203(byte command, byte[] data)
        {
            var frame = new byte[] { 0x68, command, 0, 0, 0, 0, (byte)data.Length, 0 }.Concat(data).ToList();
            // Sums every byte except the leading 0x68, and the byte cast keeps only the low 8 bits
            // of that sum.
            frame.Add((byte)frame.Skip(1).Sum(b => b));
            // For "ping" the frame is 8 header bytes, 4 data bytes, the sum byte and this trailer,
            // 14 bytes in all.
            frame.Add(0x16);
            return frame.ToArray();
        }

        /// <summary>What the device sends to identify itself, answering the router's request where its type has one.</summary>
        private static async Task Identify(R2ClientType type, Device device, string serial)
        {
            switch (type)
            {
                case R2ClientType.DIRECT:
                    break;
                case R2ClientType.SprutNet:
                    // For serial 2007, "#SN#2007#-61#" is 13 chars and is padded with '0' to 40,
                    // so the final "#" makes 41 chars.
                    device.Send($"#SN#{serial}#-61#".PadRight(40, '0') + "#");
                    break;
                case R2ClientType.НЗИФУСД203:
                    // Waits for the router's 11-byte request before answering.
                    await device.Read(11);
                    // The data is the serial parsed as a uint in BitConverter's machine byte
                    // order, followed by four zero bytes, 8 bytes in all.
                    device.Send(Usd203(2, BitConverter.GetBytes(uint.Parse(serial)).Concat(new byte[4]).ToArray()));
                    break;
                case R2ClientType.НЗИФУСД204:
                    // Waits for the router's 18-byte request first, then reads a further 16 bytes
                    // after answering.
                    await device.Read(18);
                    // The answer is 8 bytes of 0x7E, 11 fixed bytes, the serial padded with NULs
                    // to 10 bytes and 20 zero bytes. For "U204-77" that is 7 chars plus 3 NULs, 49
                    // bytes in total.
                    var answer = Enumerable.Repeat((byte)0x7E, 8).Concat(new byte[] { 0x10, 1, 2, 3, 4, 5, 6, 7, 0x00, 0x09, 0x00 })
                        .Concat(Encoding.ASCII.GetBytes(serial.PadRight(10, '\0'))).Concat(new byte[20]).ToArray();
                    device.Send(answer);
                    await device.Read(16);
                    break;
                case R2ClientType.ANCOM:
                case R2ClientType.R2:
                case R2ClientType.УСПДCD100:
                case R2ClientType.M250Old:
                case R2ClientType.CENC:
                    device.Send(serial + "\r\n");
                    break;
                default:
                    // Every type without its own case sends "serial,-61" and a CRLF.
                    device.Send($"{serial},-61\r\n");
                    break;
            }
        }

        /// <summary>The device's data as its protocol frames it.</summary>
        private static byte[] Frame(R2ClientType type, string serial, byte[] data)
        {
            switch (type)
            {
                case R2ClientType.CENC: return Cenc(0x02, 0x0A000005, data);
                case R2ClientType.НЗИФУСД203: return Usd203(0, data);
                case R2ClientType.M250Old: return new byte[] { 0x81, 0, (byte)data.Length }.Concat(data).ToArray();
                // DIRECT and the types that identify with a text line send their payload unframed.
                default: return data;
            }
        }

        [Theory]
        [InlineData(R2ClientType.DIRECT, "1")]
        [InlineData(R2ClientType.ТЕЛЕОФИСWRX, "2001")]
        [InlineData(R2ClientType.НЗИФC102, "2004")]
        [InlineData(R2ClientType.MercuryNBIOT, "2005")]
        [InlineData(R2ClientType.SprutNet, "2007")]
        [InlineData(R2ClientType.ANCOM, "2008")]
        [InlineData(R2ClientType.УСПДCD100, "2009")]
        [InlineData(R2ClientType.R2, "2010")]
        [InlineData(R2ClientType.M250Old, "2011")]
        [InlineData(R2ClientType.CENC, "10.0.0.5")]
        [InlineData(R2ClientType.НЗИФУСД203, "67305985")]
        [InlineData(R2ClientType.НЗИФУСД204, "U204-77")]
        [InlineData(R2ClientType.МЕРКУРИЙGPRS, "2012")]
        [InlineData(R2ClientType.МЕРКУРИЙ228, "2013")]
        public async Task DeviceIsIdentifiedAndBridgedToThePollingClientBothWays(R2ClientType type, string serial)
        {
            var messages = new ConcurrentQueue<string>();
            var hub = await Hub("/comHub", messages, "ClientChanged");
            int external = NiddTests.FreePort();
            CreatePort(external, type);
            // Taken once the external port listens, so the two differ.
            int local = NiddTests.FreePort();
            // Only the R2 client is created with the extra "channel 1" value, and every other type
            // passes null.
            CreateClient(serial, local, external, type == R2ClientType.R2 ? "channel 1" : null);

            using var device = new Device(external);
            await Identify(type, device, serial);
            using var polling = new TcpClient();
            polling.Connect(IPAddress.Loopback, local);
            // Data is sent only after the hub reports Transmitting, so the bridge exists before
            // "ping" goes out.
            await Until(() => Status(messages, serial) == EClientStatus.Transmitting);

            device.Send(Frame(type, serial, Encoding.ASCII.GetBytes("ping")));
            var got = new byte[4];
            var stream = polling.GetStream();
            // ReadAsync may return fewer bytes than asked for, so the loop gathers exactly four.
            for (var read = 0; read < 4;) read += await stream.ReadAsync(got, read, 4 - read);
            Assert.Equal("ping", Encoding.ASCII.GetString(got));

            stream.Write(Encoding.ASCII.GetBytes("pong"));
            // With expected set, Read ignores the count, so framing bytes the router adds around
            // "pong" do not matter.
            await device.Read(expected: "pong");
            // Both byte counters in the listing must become nonzero, which shows traffic was
            // counted in both directions.
            await Until(async () => (long)(await Client(serial))["receivedBytes"] > 0 && (long)(await Client(serial))["sentBytes"] > 0);
            await hub.DisposeAsync();
        }

        [Fact]
        public async Task DataThatComesWhileASendAwaitsTheHeartbeatReplyReachesThePollingClient()
        {
            var messages = new ConcurrentQueue<string>();
            var hub = await Hub("/comHub", messages, "ClientChanged");
            int external = NiddTests.FreePort();
            CreatePort(external, R2ClientType.НЗИФУСД204);
            int local = NiddTests.FreePort();
            CreateClient("U204-78", local, external);
            using var device = new Device(external);
            await Identify(R2ClientType.НЗИФУСД204, device, "U204-78");
            using var polling = new TcpClient();
            polling.Connect(IPAddress.Loopback, local);
            await Until(() => Status(messages, "U204-78") == EClientStatus.Transmitting);

            // After 30 s without a send the router asks the device for a heartbeat.
            byte[] Heartbeat(byte code) => Enumerable.Repeat((byte)0x7E, 8).Concat(new byte[] { code, 0, 0, 0, 0, 0, 0, 0 }).ToArray();
            // Heartbeat(8) is matched as a Latin1 string in the device's received history.
            await device.Read(expected: Encoding.Latin1.GetString(Heartbeat(8)));
            // The polling client's request waits for the reply; the device's data comes with it.
            var stream = polling.GetStream();
            stream.Write(Encoding.ASCII.GetBytes("req"));
            // Gives "req" time to reach the router so the request is already waiting when the
            // device answers.
            await Task.Delay(300);
            // The device's data and its heartbeat reply arrive in one write, so the router has to
            // split "data" from the reply.
            device.Send(Encoding.ASCII.GetBytes("data").Concat(Heartbeat(10)).ToArray());

            // The request is passed on only after the reply, and the 5-second token below limits
            // how long the polling client waits for "data".
            await device.Read(expected: "req");
            var got = new byte[4];
            using var timeout = new System.Threading.CancellationTokenSource(5000);
            for (var read = 0; read < 4;) read += await stream.ReadAsync(got.AsMemory(read), timeout.Token);
            Assert.Equal("data", Encoding.ASCII.GetString(got));
            await hub.DisposeAsync();
        }

        /// <summary>
        /// Fetches the whole client listing and takes the one entry with this serial, and Single
        /// throws if none or several match.
        /// </summary>
        private async Task<JObject> Client(string serial) => (JObject)(await Get("odata/Clients"))["value"].Single(c => (string)c["serialNumber"] == serial);

        private static EClientStatus? Status(ConcurrentQueue<string> messages, string serial)
        {
            // Each hub message is parsed as JSON taken from after its first space. If a message
            // has no space, IndexOf gives -1 and the whole message is parsed.
            var last = messages.Select(m => JObject.Parse(m.Substring(m.IndexOf(' ') + 1)))
                .LastOrDefault(c => (string)c.GetValue("serialNumber", StringComparison.OrdinalIgnoreCase) == serial);
            // Returns null when no message for this serial has arrived yet. Otherwise it returns
            // the status from the latest matching message, with property names matched without
            // regard to case.
            return last == null ? null : Enum.Parse<EClientStatus>((string)last.GetValue("status", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public async Task ClientWhoseLocalPortIsTakenStaysStopped()
        {
            var messages = new ConcurrentQueue<string>();
            var hub = await Hub("/comHub", messages, "ClientChanged");
            int external = NiddTests.FreePort();
            CreatePort(external, R2ClientType.DIRECT);
            // Port 0 lets the system pick a free port, and the listener holds that port so the
            // client cannot bind it.
            var busy = new TcpListener(IPAddress.Any, 0);
            busy.Start();
            CreateClient("4001", ((IPEndPoint)busy.LocalEndpoint).Port, external);

            // Waits for any status at all, so the assertions below only run once the client has
            // reported.
            await Until(() => Status(messages, "4001") != null);
            // A device that comes on the external port is not taken by it.
            using var device = new Device(external);
            device.Send("ping");
            // Gives the router a second to react to the device before the status is checked in
            // both the hub messages and the listing.
            await Task.Delay(1000);
            Assert.Equal(EClientStatus.Stopped, Status(messages, "4001"));
            Assert.Equal(nameof(EClientStatus.Stopped), (string)(await Client("4001"))["status"]);
            // Releases the port held for the test.
            busy.Stop();
            await hub.DisposeAsync();
        }

        [Fact]
        public async Task UnknownDeviceIsListedThenAcceptedOrRejected()
        {
            int external = NiddTests.FreePort();
            CreatePort(external, R2ClientType.ТЕЛЕОФИСWRX);
            // Taken once the external port listens, so the two differ.
            int local = NiddTests.FreePort();

            using (var stranger = new Device(external))
            {
                // Serials 3001 and 3002 are not configured, so they appear in the listing only as
                // unknown devices.
                stranger.Send("3001,-70\r\n");
                using var other = new Device(external);
                other.Send("3002,-75\r\n");
                await Until(async () => (await Get("odata/Clients"))["value"].Count() == 2);
            }
            var clients = Controller<ClientsController>();
            clients.RejectUnknown(new UnknownClientRejectViewModel { ExternalPortNumber = external, SerialNumber = "3002" });
            // Accepting keeps serial 3001 and gives it the free local port taken above.
            clients.AcceptUnknown(new UnknownClientAcceptViewModel { CurrentExternalPortNumber = external, CurrentSerialNumber = "3001", Name = "Meter", SerialNumber = "3001", LocalPort = local.ToString() });
            Assert.Equal(local, (int)(await Client("3001"))["localPort"]);
            Assert.DoesNotContain((await Get("odata/Clients"))["value"], c => (string)c["serialNumber"] == "3002");

            using var device = new Device(external);
            // A fresh connection by the accepted serial must now reach Connected, with the -70
            // from its handshake shown as rssi.
            device.Send("3001,-70\r\n");
            await Until(async () => (string)(await Client("3001"))["status"] == nameof(EClientStatus.Connected));
            Assert.Equal("-70", (string)(await Client("3001"))["rssi"]);
        }
    }
}
