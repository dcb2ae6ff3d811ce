using System;
using System.Collections.Generic;
using System.Linq;
using Syretec.Mercury.LpWan.Protocol;
using Xunit;

namespace Syretec.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// MaxPackageSize caps each package, so small values force a command to be split. Response
        /// is set for server answers.
        /// </summary>
        private static CommandParams Params(ushort maxSize, bool response = false) => new CommandParams
        {
            MeterType = MeterType.Mercury234Art,
            SerialNumber = "12345678",
            CommandNumber = 7,
            MaxPackageSize = maxSize,
            Response = response
        };

        // Sends the packages through DecodePackage on the receiving side and joins them back.
        private static byte[] Receive(ProtocolBase side, List<byte[]> packages, string password = null)
        {
            // Every package must pass DecodePackage on its own before the set is joined into one
            // command.
            var decoded = packages.Select(p =>
            {
                Assert.True(side.DecodePackage(p, 0, p.Length, out var pp));
                return pp;
            }).ToList();
            // The side must be a ProtocolClient or a ProtocolServer; any other ProtocolBase fails
            // the cast.
            bool ok = side is ProtocolClient c
                ? c.DecodeCommand(decoded, password, out _, out var command)
                : ((ProtocolServer)side).DecodeCommand(decoded, password, out _, out command);
            Assert.True(ok);
            return command;
        }

        [Fact]
        public void ConfigurationReadInSeveralPackagesRoundTrips()
        {
            var client = new ProtocolClient();
            var server = new ProtocolServer();

            // Asking for all configurations decodes as ReadConfigs with an empty type list.
            var request = Receive(server, client.CreatePackages(Params(100), client.CommandAllConfiguration()));
            Assert.True(server.DecodeReadConfiguration(request, out var toMeter, out var types));
            Assert.Equal(CommandToMeter.ReadConfigs, toMeter.Command);
            Assert.Empty(types);

            var configs = new ConfigParams[]
            {
                new ConfigTimezone { Timezone = -180 },
                new ConfigSummerTime { Shift = 0 }, // summer time off: the record is its shift alone
                new ConfigMeterParams { MeterType = MeterType.Mercury234Art, MeterAddress = 4321, Password = "111111", PortName = "COM1", PortBaud = 9600, PortDataBits = 8 }
            };
            // A 24-byte limit splits this answer, and the next line checks that it does, so
            // reassembly is exercised.
            var answerPackages = server.CreatePackages(Params(24, true), server.CommandReadConfiguration(new DateTime(2024, 5, 6, 7, 8, 9), configs));
            Assert.True(answerPackages.Count > 1);

            var answer = Receive(client, answerPackages);
            Assert.True(client.DecodeConfiguration(answer, out var header, out var read));
            Assert.Equal(ErrorCode.NoError, header.ErrorCode);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), header.DateTime);
            Assert.Equal(-180, Assert.IsType<ConfigTimezone>(read[0]).Timezone);
            Assert.Equal(0, Assert.IsType<ConfigSummerTime>(read[1]).Shift);
            var meter = Assert.IsType<ConfigMeterParams>(read[2]);
            Assert.Equal((4321u, "111111", 9600u), (meter.MeterAddress, meter.Password, meter.PortBaud));
        }

        [Fact]
        public void RebootCarriesPasswordCrcAndIsAnswered()
        {
            var client = new ProtocolClient();
            var server = new ProtocolServer();

            var request = Receive(server, client.CreatePackages(Params(100), client.CommandReboot("pass")));
            Assert.True(server.DecodeReboot(request, out _, out var crc));
            var data = System.Text.Encoding.UTF8.GetBytes("pass");
            // The reboot request carries the CRC16 of the password's UTF-8 bytes.
            Assert.Equal(Syretec.Types.Utils.Crc16(data, 0, data.Length), crc);

            var answer = Receive(client, server.CreatePackages(Params(100, true), server.CommandSuccess(DateTime.Now, CommandFromMeter.ResultReboot)));
            Assert.True(client.DecodeReboot(answer, out var header));
            Assert.Equal(CommandFromMeter.ResultReboot, header.Command);
            // A reboot answer must not also be accepted as a meter-state answer.
            Assert.False(client.DecodeMeterState(answer, out _, out _));
        }

        [Fact]
        public void EncryptedCompressedCommandRoundTripsOnlyWithItsPassword()
        {
            var client = new ProtocolClient();
            var server = new ProtocolServer();
            // Sixty identical entries and a 40-byte limit make the data repetitive for compression
            // and long enough to split.
            var types = Enumerable.Repeat(ConfigType.Timezone, 60).ToArray();
            var p = Params(40);
            p.Encrypted = true; p.Compressed = true; p.PasswordEncrypt = "secret";

            var packages = client.CreatePackages(p, client.CommandReadConfiguration(types));
            var request = Receive(server, packages, "secret");
            Assert.True(server.DecodeReadConfiguration(request, out _, out var read));
            Assert.Equal(types, read);

            // The packages are decoded again so the wrong password fails in DecodeCommand. It
            // throws CryptographicException rather than returning false.
            var decoded = packages.Select(x => { server.DecodePackage(x, 0, x.Length, out var pp); return pp; }).ToList();
            Assert.Throws<System.Security.Cryptography.CryptographicException>(() => server.DecodeCommand(decoded, "wrong", out _, out _));
        }

        [Fact]
        public void BrokenCrcOrWrongDirectionIsRefused()
        {
            var client = new ProtocolClient();
            var server = new ProtocolServer();
            var package = client.CreatePackages(Params(100), client.CommandReadMeterState()).Single();

            Assert.True(server.DecodePackage(package, 0, package.Length, out var pp));
            // A package from the client is not taken as an answer by another client.
            Assert.False(client.DecodeCommand(new List<PackageParams> { pp }, null, out _, out _));

            package[package.Length - 3] ^= 0x01;
            // A single flipped bit is enough for DecodePackage to refuse the package.
            Assert.False(server.DecodePackage(package, 0, package.Length, out _));

            // ReceivePackage finds a good package behind leading noise.
            var good = client.CreatePackages(Params(100), client.CommandReadMeterState()).Single();
            // Two noise bytes sit in front of a valid package.
            var buffer = new byte[] { 0xAA, 0x55 }.Concat(good).ToArray();
            int length = buffer.Length;
            // ReceivePackage returns the package length and moves the package to the start of the
            // buffer, as the next assert checks.
            Assert.Equal(good.Length, server.ReceivePackage(buffer, ref length, -1, true, 100));
            Assert.Equal(good, buffer.Take(good.Length).ToArray());
        }
    }
}
