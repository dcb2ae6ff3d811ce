using System.Linq;
using DecoderLibrary;
using DefinitionLibrary;
using Xunit;

namespace Syretec.Tests
{
    /// <summary>DLMS/COSEM answers, made with the A-XDR encoding, decoded by the decoder library.</summary>
    public class DecoderTests
    {
        /// <summary>
        /// An HDLC I-frame as the meter answers: format and length (the bytes between the flags), the client's
        /// address 0x21, the server's 0x03, control, HCS, the LLC and the APDU, FCS.
        /// </summary>
        public static string Frame(string apdu)
        {
            var information = BasicClass.str_To_Byte("E6 E7 00 " + apdu).ToArray();
            var header = new byte[] { 0xA0, (byte)(information.Length + 9), 0x21, 0x03, 0x30 };
            var hcs = BasicClass.calulateCrc(BasicClass.pppfcs16(header, 0, header.Length));
            var frame = header.Concat(hcs).Concat(information).ToArray();
            var fcs = BasicClass.calulateCrc(BasicClass.pppfcs16(frame, 0, frame.Length));
            return "7E " + BasicClass.massivByteToString(frame.Concat(fcs).ToArray()) + " 7E";
        }

        [Fact]
        public void ClockAndRegisterAnswersAreDecoded()
        {
            var clock = new decoderClassid8();
            clock.createAllDictionary();
            var decodeTime = clock.metodDecoder("08,00.00.01.00.00.255,02", (int)AnalysisDataDLMS.enumTypeRequest.typeRequestAttribute);
            // GET-Response-Normal, success, octet-string(12): 2024-05-06, Monday, 12:34:56.
            var time = decodeTime(Frame("C4 01 C1 00 09 0C 07 E8 05 06 01 0C 22 38 00 80 00 00"));
            Assert.Equal(new System.DateTime(2024, 5, 6, 12, 34, 56).ToString(), time);
            Assert.Equal("ERROR RESPONSE", decodeTime(Frame("C4 01 C1 01 04")));

            // Register: double-long-unsigned 500, and scaler -1 with unit Wh.
            Assert.Equal("500", decoderClassidG3.analysisValue03_00_00_00_00_00_255_02(Frame("C4 01 C1 00 06 00 00 01 F4")));
            Assert.Equal("-1,Wh,active energy", decoderClassidG3.analysis03_00_00_00_00_00_255_03(Frame("C4 01 C1 00 02 02 0F FF 16 1E")));
            // A long (tag 10) is signed.
            Assert.Equal("-2", decoderClassidG3.analysisValue03_00_00_00_00_00_255_02(Frame("C4 01 C1 00 10 FF FE")));

            // Attribute 1 of the transparent-mode object is its logical name.
            var data = new decoderClassid1();
            data.createAllDictionary();
            Assert.Equal("0000810200FF", data.metodDecoder("01,00.00.129.02.00.255,01", (int)AnalysisDataDLMS.enumTypeRequest.typeRequestAttribute)(Frame("C4 01 C1 00 09 06 00 00 81 02 00 FF")));
        }

        [Fact]
        public void ListsInABlockAnswerBeginWithTheirFirstEntry()
        {
            // Object list: class id, version and logical name of each object.
            var objects = new DecoderClassid15();
            objects.createAllDictionary();
            const string clock = "000800000001 0000FF", register = "000300010001 0800FF";
            var list = objects.metodDecoder("15,00.00.40.00.00.255,02", (int)AnalysisDataDLMS.enumTypeRequest.typeRequestAttribute);
            Assert.Equal((clock + "$" + register).Replace(" ", ""), list(Frame("C4 02 C1 00 01 02 " + clock + register)));

            // Season profile in one block that is also the last: name, start and week of each season.
            var calendar = new DecoderClassId20();
            calendar.createAllDictionary();
            var seasons = calendar.metodDecoder("20,00.00.13.00.00.255,03", (int)AnalysisDataDLMS.enumTypeRequest.typeRequestAttribute)(Frame("C4 02 C1 01 00 00 00 01 81 2C 01 02"
                + " 02 03 09 01 01 09 0C 07 E8 01 01 FF 00 00 00 00 80 00 00 09 01 01 02 03 09 01 02 09 0C 07 E8 06 01 FF 00 00 00 00 80 00 00 09 01 02"));
            Assert.Equal("0101090C07E80101FF00000000800000090101", seasons.Split(System.Environment.NewLine)[0]);
        }

        [Fact]
        public void PacketsAreEncryptedWithZeroPaddingAndDecryptedByteForByte()
        {
            var key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            var iv = new byte[16];
            var packet = Enumerable.Range(0, 15).Select(i => (byte)(0xF0 + i)).ToArray();
            var encrypted = AesClass.encryptArrayByte(packet, key, iv);
            Assert.Equal(packet.Append((byte)0), AesClass.DecryptStringFromBytes_AesByte(encrypted, key, iv));
        }

        [Fact]
        public void DateFieldsAndSpecialDaysAreDecodedWhole()
        {
            // Clock attribute 5 (DST begin): all 12 bytes of the octet string.
            var clock = new decoderClassid8();
            clock.createAllDictionary();
            var dstBegin = clock.metodDecoder("08,00.00.01.00.00.255,05", (int)AnalysisDataDLMS.enumTypeRequest.typeRequestAttribute);
            Assert.Equal("FFFF03FE07020000FF800000", dstBegin(Frame("C4 01 C1 00 09 0C FF FF 03 FE 07 02 00 00 FF 80 00 00")));

            // A special-days table of ten entries: its count 0A is hex.
            var days = new DecoderClassid11();
            days.createAllDictionary();
            var entries = string.Concat(Enumerable.Range(0, 10).Select(i => " 02 03 12 00 " + i.ToString("X2") + " 09 05 07 E8 01 01 FF 11 01"));
            var table = days.metodDecoder("11,00.00.11.00.00.255,02", (int)AnalysisDataDLMS.enumTypeRequest.typeRequestAttribute)(Frame("C4 01 C1 00 01 0A" + entries));
            Assert.Equal(10, table.Split('$', System.StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.EndsWith("$0203120009090507E80101FF1101", table);

            // DLMS counts Sunday as day 7.
            Assert.Equal("07", createCommnadHDLC.convertDateTimeMeter(new System.DateTime(2024, 5, 5)).Substring(12, 2));

            // A value quality is good when it has neither the Uncertain nor the Bad bit.
            Assert.True(Syretec.Mercury.LpWan.Protocol.ProtocolHelper.IsGoodQuality(Syretec.Mercury.LpWan.Protocol.ValueQuality.GoodPeriodIncomplete));
            Assert.False(Syretec.Mercury.LpWan.Protocol.ProtocolHelper.IsGoodQuality(Syretec.Mercury.LpWan.Protocol.ValueQuality.BadTimeInaccurate));
        }

        [Fact]
        public void ProfileRecordCutByTheBlockEndIsCarriedIntoTheNextBlock()
        {
            // Monthly records: structure of 9, a date-time and eight double-long-unsigned values.
            string Record(int month, int value) => "0209090C07E8" + month.ToString("X2") + "0104000000008000FF"
                + string.Concat(Enumerable.Range(0, 8).Select(i => "06" + (value + i).ToString("X8")));
            var first = Record(1, 100);
            var second = Record(2, 200);

            var block1 = Frame("C4 02 C1 00 00 00 00 01 00 8C 01 02 " + first + second.Substring(0, 60));
            var result1 = ClassFunctionDecoder.separationAnswer0702Month(block1);
            Assert.Equal(first + "$", result1);
            Assert.Equal(second.Substring(0, 60), RemainderAnswer.remainderAnswer0702);

            var block2 = Frame("C4 02 C1 01 00 00 00 02 00 2A " + second.Substring(60));
            var result2 = ClassFunctionDecoder.separationAnswer0702Month(block2);
            Assert.StartsWith(second, result2);
            Assert.Equal(string.Empty, RemainderAnswer.remainderAnswer0702);
        }

        [Fact]
        public void ProfileAnswerGivesItsRecordsWithTheirValues()
        {
            // Array of ten structures (count 0A): date-time and four double-long-unsigned values.
            var answer = Frame("C4 01 C1 00 01 0A" + string.Concat(Enumerable.Range(1, 10).Select(r => " 02 05 09 0C 07 E8 05 06 01 0C "
                + (3 * r).ToString("X2") + " 00 00 80 00 00" + string.Concat(Enumerable.Range(0, 4).Select(v => " 06 " + (10 * r + v).ToString("X8"))))));
            var records = ClassFunctionDecoder.separationValueColumnsLoadProfil(ClassFunctionDecoder.separationAnswer0702(answer));

            Assert.Equal(10, records.Count);
            Assert.EndsWith("$10$11$12$13", records[0]);
            Assert.EndsWith("$100$101$102$103", records[9]);
            Assert.Contains("12:30", records[9]);
        }

        [Fact]
        public void EventRecordsAreDecodedFromTheirDateOnAndAnUnreadableProfileDateSkipsOneRecord()
        {
            // A date-time (2024-05-06 12:34:56), then code, index, counters and two 4-byte fields; behind an array
            // and structure header, so the date begins past the fourth character.
            const string time = "090C07E80506010C223800800000";
            var record = "01010205" + time + "11 01 02 0005 11 0003 06 0000000A 06 0000003C".Replace(" ", "");
            foreach (var log in new[] { "00", "05", "06", "03" })
                Assert.Equal(new System.DateTime(2024, 5, 6, 12, 34, 56), ClassFunctionDecoder.metodResultEventForString("00.00.99.98." + log + ".255")(record).commitTime);

            // A time correction: the time before, the time after, then the 06 tag and its 4-byte value (300 s).
            var correction = ClassFunctionDecoder.metodResultEventForString("00.00.99.98.13.255")(time + time + "060000012C");
            Assert.Equal("00:05:00", correction.param2);

            // A record whose date is empty is skipped; the record after it is still converted.
            var profile = ClassFunctionDecoder.listValueProfil(new[] { "$1", new System.DateTime(2024, 5, 6, 12, 0, 0) + "$2" }.ToList(), new() { 1, 10 });
            Assert.Equal(20, profile.Single().param1);
        }

        [Fact]
        public void ProfileColumnsGoOnInTheTenthBlock()
        {
            // Capture objects: class 3, a logical name, attribute 2, data index 0; the second is cut by the block end.
            const string first = "020412000309060100010800FF0F02120000", second = "020412000309060100020800FF0F02120000";
            var columns = new decoderClassid7();
            Assert.Equal(first + "$", columns.analysis07_XX_03Month(Frame("C4 02 C1 00 00 00 00 01 00 1D 01 02 " + first + second.Substring(0, 18))));
            Assert.Equal(second + "$", columns.analysis07_XX_03Month(Frame("C4 02 C1 01 00 00 00 0A 00 09 " + second.Substring(18))));
        }
    }
}
