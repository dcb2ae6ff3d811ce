/*
 * Checks HDLC frame building and the serial and TCP channels of the DLMS libraries. The first two
 * tests only build frames and check their bytes and the shared sequence counter. The others open a
 * pty pair, serve its device end from a thread or from LpWanModuleStandIn, and drive the library
 * over the app end to see how short, split or over-long answers and block transfers are handled.
 * BasicClass keeps static state (lastByteTypeFrame, logger, DlamsCosemConnect), which the tests
 * set before relying on it.
 */
using System.Linq;
using DefinitionLibrary;
using Xunit;

namespace Syretec.Tests
{
    /// <summary>HDLC frames built by the DLMS definitions library.</summary>
    public class HdlcTests
    {
        /// <summary>
        /// Works on the parsed frame: for the nine-byte SNRM frame the CRC runs over bytes 1 to 5,
        /// and the FCS sits in bytes 6 and 7 before the closing flag.
        /// </summary>
        private static bool FcsFits(string frame)
        {
            var bytes = BasicClass.str_To_Byte(frame).ToArray();
            // Between the flags: everything but the FCS gives the FCS that the frame carries.
            var fcs = BasicClass.calulateCrc(BasicClass.pppfcs16(bytes, 1, bytes.Length - 4));
            // The two FCS bytes are the ones just before the closing flag.
            return fcs[0] == bytes[bytes.Length - 3] && fcs[1] == bytes[bytes.Length - 2];
        }

        [Fact]
        public void SnrmAndDisconnectFramesCarryAddressesAndFcs()
        {
            // The server address 0x03 comes before the client's 0x21 in the frame, and the length
            // 07 counts the seven bytes between the flags.
            Assert.Equal("7E A0 07 03 21 93 0F 01 7E", createCommnadHDLC.commandSNRM(0x21, 0x03));
            var disc = createCommnadHDLC.commandDISCONECT(0x21, 0x03);
            Assert.StartsWith("7E A0 07 03 21 53", disc);
            Assert.True(FcsFits(disc));
        }

        [Fact]
        public void ReadFramesAdvanceTheSequenceNumbers()
        {
            // lastByteTypeFrame is static, so it is set here; otherwise the control bytes below
            // would depend on frames built by earlier tests.
            BasicClass.lastByteTypeFrame = 0x10;
            // A write with no value between the two reads builds no frame and takes no sequence number.
            var emptyWrite = stCommand.createStCommand("1,0.0.96.1.0.255,2", 1);
            // signSetParameters marks the command as a write, and with no value given to write it
            // yields no frame.
            emptyWrite.signSetParameters = 1;
            var commands = createCommnadHDLC.createCommandForConnection(new[]
            {
                stCommand.createStCommand("8,0.0.1.0.0.255,2", 1),
                emptyWrite,
                stCommand.createStCommand("1,0.0.96.1.0.255,2", 1)
            }.ToList(), 0, 0x21, 0x03);

            Assert.Equal(2, commands.Count);
            var clock = BasicClass.str_To_Byte(commands[0].commnad).ToArray();
            // Header: format, length, addresses, I-frame control N(S)=0 N(R)=0; then the GET of
            // class 8, OBIS 0.0.1.0.0.255, attribute 2.
            Assert.Equal(new byte[] { 0x7E, 0xA0, (byte)(clock.Length - 2), 0x03, 0x21, 0x10 }, clock.Take(6).ToArray());
            // Eight bytes are skipped first: the opening flag, five header bytes and the two HCS
            // bytes.
            Assert.Equal("E6E600C001C100080000010000FF0200", BasicClass.massivByteToString(clock.Skip(8).Take(16).ToArray()).Replace(" ", ""));
            Assert.True(FcsFits(commands[0].commnad));
            // The second frame's control 0x32 has N(S)=1 and N(R)=1, one step past the first
            // frame's 0x10.
            Assert.Equal(0x32, BasicClass.str_To_Byte(commands[1].commnad)[5]);
            // After two frames the counter already holds the control byte for the next one, 0x54,
            // with both numbers at 2.
            Assert.Equal(0x54, BasicClass.lastByteTypeFrame);
            // Each step adds 0x22; six steps run 0x76, 0x98, 0xBA, 0xDC, 0xFE and then wrap to
            // 0x10, as both numbers count modulo 8.
            for (int i = 0; i < 6; i++) BasicClass.nextInformByte();
            Assert.Equal(0x10, BasicClass.lastByteTypeFrame);
        }

        [Fact]
        public async System.Threading.Tasks.Task ShortValueIsWrittenAsTheLastBlockAndAnAnswerShortOfItsFcsFails()
        {
            using var pty = new PtyPair();
            // A buffer size of 1 turns off FileStream buffering, so every write reaches the pty at
            // once.
            using var device = new System.IO.FileStream(pty.Device, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite, 1);
            using var port = new System.IO.Ports.SerialPort(pty.App, 9600);
            port.Open();
            // The library logs through this static logger, so it is set before any channel is
            // used.
            BasicClass.logger = new TestLog();
            // The meter's answer comes without its last two bytes (FCS and flag cut).
            var received = new System.Collections.Concurrent.ConcurrentQueue<byte[]>();
            new System.Threading.Thread(() =>
            {
                var buffer = new byte[512];
                try
                {
                    // The loop answers every chunk the library sends; it ends on a zero-length
                    // read or on any exception, such as when the pty is disposed.
                    for (int n; (n = device.Read(buffer, 0, buffer.Length)) > 0;)
                    {
                        received.Enqueue(buffer.Take(n).ToArray());
                        var answer = BasicClass.str_To_Byte(DecoderTests.Frame("C5 01 C1 00")).ToArray();
                        device.Write(answer, 0, answer.Length - 2);
                    }
                }
                catch (System.Exception) { }
            }) { IsBackground = true }.Start();

            // A single short value, a double-long-unsigned 1, is written to register attribute 2
            // and goes out as one block.
            var results = await new TPLLibrary.ClassTasks(null, port, m => { }, 0x61, 0x03, m => { })
                .executeFlowWritteBlockAsync(new[] { "0600000001" }.ToList(), "03,1.0.1.8.0.255,02");

            // SET-Request-With-First-Datablock, no access selection, last-block set, block 1.
            Assert.Contains("C102C1000301000108 00FF0200 0100000001".Replace(" ", ""), BasicClass.massivByteToString(received.First()).Replace(" ", ""));
            // The cut answer gives the single result a non-empty error description.
            Assert.NotEmpty(results.Single().DesribError);

            // A day profile (class 20, attribute 9) of two actions fits one block, which is the last.
            received.Clear();
            await new TPLLibrary.ClassTasks(null, port, m => { }, 0x61, 0x03, m => { }).executeFlowWritteBlockAsync(
                new[] { "1$0203090408000000090600000A0064FF120001", "1$0203090414000000090600000A0064FF120002" }.ToList(), "20,0.0.13.0.0.255,09");
            // The chunks are joined before searching, since a serial read can split a frame; the
            // match has block number 1 with the last-block flag set.
            Assert.Contains("C102C1001400000D0000FF09 0001 00000001".Replace(" ", ""), BasicClass.massivByteToString(received.SelectMany(b => b).ToArray()).Replace(" ", ""));
            // Built without the whole list, the first block of a day profile carries the same flags.
            Assert.Contains("C102C1001400000D0000FF09 0001 00000001".Replace(" ", ""), createCommnadHDLC.setRequestWithBlockTransfer(0x61, 0x03, 0x10, 20,
                "0.0.13.0.0.255", 9, 1, new() { "0203090408000000090600000A0064FF120001" }, 1, 1, 1, 1).Replace(" ", ""));

            // Over TCP, an answer one byte short of its frame fails the same way.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port; after the one accepted connection the
            // listener is no longer needed.
            listener.Start();
            using var socket = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            socket.Connect((System.Net.IPEndPoint)listener.LocalEndpoint);
            using var meter = listener.AcceptSocket();
            listener.Stop();
            new System.Threading.Thread(() =>
            {
                try
                {
                    for (var buffer = new byte[512]; meter.Receive(buffer) > 0;)
                    {
                        var answer = BasicClass.str_To_Byte(DecoderTests.Frame("C5 01 C1 00")).ToArray();
                        // One byte short means the closing flag never arrives.
                        meter.Send(answer, answer.Length - 1, System.Net.Sockets.SocketFlags.None);
                    }
                }
                catch (System.Exception) { }
            }) { IsBackground = true }.Start();
            var channel = TPLLibrary.FabricaCommunicationMetod.CreateFabricaCommunicationMetod().GetMetodCommunication("TCP/IP");
            channel.socket = socket;
            channel.metodaddItemListBox = channel.metodaddAllItemListBox = m => { };
            // The expected text is the start of the TCP channel's error for an answer shorter than
            // its frame length.
            Assert.StartsWith("ОШИБКА ЧТЕНИЯ -Длина считанного массива меньше заданной",
                channel.sendMessageAndReciveAnswer(Command.createCommand(createCommnadHDLC.commandSNRM(0x21, 0x03), "SNRM", 1)).DesribError);
        }

        [Fact]
        public void AssociationAnswerInTwoPartsConnectsAndAnAnswerLongerThanItsFrameFails()
        {
            using var pty = new PtyPair();
            using var meter = new System.IO.FileStream(pty.Device, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite, 1);
            using var port = new System.IO.Ports.SerialPort(pty.App, 9600);
            port.Open();
            BasicClass.logger = new TestLog();
            // An AARE that accepts the association: result 0, diagnostic 0.
            var aare = BasicClass.str_To_Byte(DecoderTests.Frame("61 0C A2 03 02 01 00 A3 05 A1 03 02 01 00")).ToArray();
            new System.Threading.Thread(() =>
            {
                var buffer = new byte[512];
                try
                {
                    // The first answer comes in two parts, the second with one byte past its frame.
                    for (int n, answer = 0; (n = meter.Read(buffer, 0, buffer.Length)) > 0; answer++)
                    {
                        // The first six bytes reach the header's length byte; the 300 ms pause
                        // makes the channel wait for the rest of the frame.
                        if (answer == 0)
                        {
                            meter.Write(aare, 0, 6);
                            System.Threading.Thread.Sleep(300);
                            meter.Write(aare, 6, aare.Length - 6);
                        }
                        else meter.Write(aare.Append((byte)0x7E).ToArray());
                    }
                }
                catch (System.Exception) { }
            }) { IsBackground = true }.Start();
            var channel = TPLLibrary.FabricaCommunicationMetod.CreateFabricaCommunicationMetod().GetMetodCommunication("Direct HDLC");
            channel.serialPort = port;
            channel.metodaddItemListBox = channel.metodaddAllItemListBox = m => { };

            // The static flag is cleared first, so the assertion below shows that this exchange
            // set it.
            BasicClass.DlamsCosemConnect = false;
            // The reply is the AARE byte for byte, joined from its two parts.
            Assert.Equal(aare, channel.sendMessageAndReciveAnswer(Command.createCommand(createCommnadHDLC.commandSNRM(0x21, 0x03), "AARQ", 1)).ReadAnswer);
            Assert.True(BasicClass.DlamsCosemConnect);
            // The answer that runs one byte past its frame gives a non-empty error description.
            Assert.False(string.IsNullOrEmpty(channel.sendMessageAndReciveAnswer(Command.createCommand(createCommnadHDLC.commandSNRM(0x21, 0x03), "SNRM", 1)).DesribError));
        }

        [Fact]
        public void CommandListFollowsTheBlocksOfAProfileOverTheSerialPort()
        {
            using var pty = new PtyPair();
            // The module on the device end answers the profile read with the data in blocks.
            using var module = LpWanDevice.LpWanModuleStandIn.Open(pty.Device);
            using var port = new System.IO.Ports.SerialPort(pty.App, 9600);
            port.Open();
            BasicClass.logger = new TestLog();
            // The sequence counter is reset, because the frames built below take their control
            // bytes from it.
            BasicClass.lastByteTypeFrame = 0x10;
            var commands = createCommnadHDLC.createCommandForConnection(new[] { stCommand.createStCommand("07,1.0.99.1.0.255,02", 1) }.ToList(), 0, 0x61, 0x03);

            // executeFlowCmmand runs the GET and then asks for each further block until the last
            // one, returning one answer per exchange.
            var answers = new TPLLibrary.ClassTasks(null, port, m => { }, 0x61, 0x03, m => { }).executeFlowCmmand(commands);

            // Six records of 21 bytes and the array header make 128 bytes: three blocks of at most 48.
            Assert.Equal(3, answers.Count);
            // The third answer's command carries the profile descriptor with $ and block number 2
            // in eight hex digits.
            Assert.Equal("07,1.0.99.1.0.255,02$00000002", answers[2].WtriteCommand.describCommand);
            // The 20 hex characters skipped after C402C1 are the last-block flag, the four-byte
            // block number, the result and the one-byte data length; the 6 cut from the end are
            // the FCS and the closing flag, so only each block's data is joined.
            var data = answers.SelectMany(a => { var s = BasicClass.massivByteToString(a.ReadAnswer).Replace(" ", ""); var i = s.IndexOf("C402C1"); return BasicClass.str_To_Byte(s.Substring(i + 20, s.Length - i - 26)); }).ToArray();
            Assert.Equal(128, data.Length);
            // After the two array-header bytes, 16 bytes into the first record there is a
            // double-long-unsigned (tag 06) holding 0x3E8, that is 1000.
            Assert.Equal(new byte[] { 0x06, 0x00, 0x00, 0x03, 0xE8 }, data.Skip(2 + 16).Take(5).ToArray());
        }
    }
}
