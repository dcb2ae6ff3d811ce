using System;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types;
using Xunit;

namespace Syretec.Tests
{
    public class TypesTests
    {
        [Fact]
        public void SettingsTextsOfMembersFlagsAndUnknownValues()
        {
            Assert.Equal("Time zone", SettingsAttribute.EnumToStr(ConfigType.Timezone));
            Assert.Equal(ConfigType.Timezone, SettingsAttribute.StrToEnum("Time zone", typeof(ConfigType)));
            // Utils.EnumToStr appends the numeric value: Timezone is 3.
            Assert.Equal("Time zone (3)", Utils.EnumToStr(ConfigType.Timezone));

            var flags = PackageOptions.FirstPacket | PackageOptions.Compressed;
            // Combined flags are joined with ", " and parse back to the same mask.
            Assert.Equal("FirstPacket, Compressed", SettingsAttribute.EnumToStr(flags));
            Assert.Equal(flags, SettingsAttribute.StrToEnum("FirstPacket, Compressed", typeof(PackageOptions)));

            // A number that is no member keeps its value, unless only settings keys are asked for.
            Assert.Equal("99", SettingsAttribute.EnumToStr((ConfigType)99));
            // With the second argument true, a value that is no member yields an empty string.
            Assert.Equal(string.Empty, SettingsAttribute.EnumToStr((ConfigType)99, true));
            Assert.Equal((ConfigType)99, ValueUtils.ConvertToType<ConfigType>(99, false));
            // By default an unknown number maps to None; passing false keeps it as is.
            Assert.Equal(ConfigType.None, ValueUtils.ConvertToType<ConfigType>(99));
            Assert.Equal(ConfigType.Timezone, ValueUtils.ConvertToType<ConfigType>(3));
        }

        [Fact]
        public void EnumMaskReadFromDataKeepsEveryFlag()
        {
            var data = new byte[] { 0x11, 0x00 };
            int offset = 0;
            // The two bytes are read as one mask, and 0x11 holds both flags.
            Assert.True(data.DataToEnum(ref offset, 2, out PackageOptions options));
            Assert.Equal(PackageOptions.FirstPacket | PackageOptions.Compressed, options);
            Assert.Equal(2, offset);
            // The offset is already at the end, so reading one more byte fails.
            Assert.False(data.DataToEnum(ref offset, 1, out options));
        }

        [Fact]
        public void CompressionAndEncryptionRoundTrip()
        {
            var source = new byte[300];
            // Values cycle 0..6, so the data repeats and must compress smaller.
            for (int i = 0; i < source.Length; i++) source[i] = (byte)(i % 7);

            var compressed = source.CompressData(0, source.Length);
            Assert.True(compressed.Length < source.Length);
            Assert.Equal(source, compressed.DecompressData(0, compressed.Length));

            var encrypted = source.EncryptData(0, source.Length, "key");
            Assert.NotEqual(source, encrypted);
            Assert.Equal(source, encrypted.DecryptData(0, encrypted.Length, "key"));
        }
    }
}
