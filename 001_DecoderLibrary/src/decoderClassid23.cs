/*
 * Decodes hex-text responses for request keys of the form "23,<dotted code>,<attribute number>"
 * into readable values, and gives each key a Russian display name. createAllDictionary fills two
 * tables keyed by the same 45 strings: one maps a key to a decoder delegate, the other maps it to
 * a name. It also creates two more tables that start empty. Callers use metodDecoder to get the
 * delegate and metodNameParametersToMetod to get the name, choosing the table with typeRequest,
 * and then pass the raw response to the delegate. Each analysis23_00_00_22_00_00_255_* decoder
 * strips spaces, checks for the marker, the title and the status byte, then cuts out the payload
 * between the status byte and the last six characters.
 */
using System.Collections.Generic;
using static DefinitionLibrary.BasicClass;


using DefinitionLibrary;

namespace DecoderLibrary
{
    /// <summary>
    /// Each instance holds its own tables. createAllDictionary must run on the instance before any
    /// lookup; otherwise the foreach loops walk a null table and throw NullReferenceException.
    /// </summary>
    public class decoderClassid23 : abstraсtDecoderClass
    {
        /// <summary>
        /// Maps a key to its display name and holds the same 45 keys as dictayDecoderMetod. It is
        /// private, so it is reached only through metodNameParametersToMetod with typeRequest 1.
        /// </summary>
        private Dictionary<string, string> dictayNameParameters;
        /// <summary>
        /// Maps a key to its decoder delegate. Several keys share one delegate, so a delegate alone
        /// does not tell which attribute was requested.
        /// </summary>
        private Dictionary<string, dgDecoderMetod> dictayDecoderMetod;
        /// <summary>
        /// Searched by metodNameParametersToMetod when typeRequest is 0. It is created empty, so
        /// that path returns string.Empty unless other code adds entries to this public table.
        /// </summary>
        public Dictionary<string, string> dictayNameParametersToMetod;
        /// <summary>
        /// Searched by metodDecoder when typeRequest is 0. It is created empty, so that path
        /// returns null unless other code adds entries to this public table.
        /// </summary>
        public Dictionary<string, dgDecoderMetod> dictayDecoderMetodToMetod;

        public decoderClassid23() { }

        public override void createAllDictionary()
        {
            // Each create method builds a fresh dictionary and none reads another, so the order of
            // these calls has no effect. Calling this again replaces all four tables and drops any
            // entries added to the public ones.
            createDictayDecoderMetod();
            createdictayNameParameters();
            createDictayDecoderMetodToMetod();
            createdictayNameParametersToMetod();
        }

        /// <summary>
        /// Does a linear search with ordinal, case-sensitive string equality. typeRequest 1 picks
        /// the filled table and 0 picks the empty one; any other value, or a key not found, returns
        /// null, so the caller must check before invoking. Example: ("23,00.02.22.00.00.255,07", 1)
        /// returns analysis23_00_00_22_00_00_255_05.
        /// </summary>
        public override dgDecoderMetod metodDecoder(string x, int typeRequest)
        {
            if (typeRequest == 1)
                foreach (var item in dictayDecoderMetod)
                {
                    if (item.Key == x)
                        return item.Value;
                }

            if (typeRequest == 0)
                foreach (var item in dictayDecoderMetodToMetod)
                {
                    if (item.Key == x)
                        return item.Value;
                }

            return null;
        }

        /// <summary>
        /// Uses the same table choice as metodDecoder, but a miss or an unknown typeRequest returns
        /// string.Empty instead of null. Example: ("23,00.00.22.00.00.255,02", 1) returns "Скорость
        /// связи".
        /// </summary>
        public override string metodNameParametersToMetod(string x, int typeRequest)
        {
            if (typeRequest == 1)
            foreach (var item in dictayNameParameters)
            {
                    if (item.Key == x)
                        return  item.Value;
            }

            if (typeRequest == 0)
                foreach (var item in dictayNameParametersToMetod)
                {
                    if (item.Key == x)
                        return item.Value;
                }

            return string.Empty;
        }





        //  создание словаря методов-декодеров  ключ-параметр запроса  значение-функция обработки параметра  
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetod()
        {
            // Builds five groups of nine keys that differ only in the second dotted field, 00 to
            // 04. Every group maps attribute numbers alike: 01 and 02 have their own decoders, 03
            // and 04 share the one-byte decoder, and 05 to 09 share the two-byte decoder. Add
            // throws on a duplicate key, so a new entry needs an unused key.
            dictayDecoderMetod = new Dictionary<string, dgDecoderMetod>();



            dictayDecoderMetod.Add("23,00.00.22.00.00.255,01", analysis23_00_00_22_00_00_255_01);
            dictayDecoderMetod.Add("23,00.00.22.00.00.255,02", analysis23_00_00_22_00_00_255_02);
            dictayDecoderMetod.Add("23,00.00.22.00.00.255,03", analysis23_00_00_22_00_00_255_03);
            // Attribute 04 uses the attribute 03 decoder, so its result is also the second byte of
            // a two-byte payload.
            dictayDecoderMetod.Add("23,00.00.22.00.00.255,04", analysis23_00_00_22_00_00_255_03);
            dictayDecoderMetod.Add("23,00.00.22.00.00.255,05", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.00.22.00.00.255,06", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.00.22.00.00.255,07", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.00.22.00.00.255,08", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.00.22.00.00.255,09", analysis23_00_00_22_00_00_255_05);

            dictayDecoderMetod.Add("23,00.01.22.00.00.255,01", analysis23_00_00_22_00_00_255_01);
            dictayDecoderMetod.Add("23,00.01.22.00.00.255,02", analysis23_00_00_22_00_00_255_02);
            dictayDecoderMetod.Add("23,00.01.22.00.00.255,03", analysis23_00_00_22_00_00_255_03);
            dictayDecoderMetod.Add("23,00.01.22.00.00.255,04", analysis23_00_00_22_00_00_255_03);
            dictayDecoderMetod.Add("23,00.01.22.00.00.255,05", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.01.22.00.00.255,06", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.01.22.00.00.255,07", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.01.22.00.00.255,08", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.01.22.00.00.255,09", analysis23_00_00_22_00_00_255_05);

            dictayDecoderMetod.Add("23,00.02.22.00.00.255,01", analysis23_00_00_22_00_00_255_01);
            dictayDecoderMetod.Add("23,00.02.22.00.00.255,02", analysis23_00_00_22_00_00_255_02);
            dictayDecoderMetod.Add("23,00.02.22.00.00.255,03", analysis23_00_00_22_00_00_255_03);
            dictayDecoderMetod.Add("23,00.02.22.00.00.255,04", analysis23_00_00_22_00_00_255_03);
            dictayDecoderMetod.Add("23,00.02.22.00.00.255,05", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.02.22.00.00.255,06", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.02.22.00.00.255,07", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.02.22.00.00.255,08", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.02.22.00.00.255,09", analysis23_00_00_22_00_00_255_05);

            dictayDecoderMetod.Add("23,00.03.22.00.00.255,01", analysis23_00_00_22_00_00_255_01);
            dictayDecoderMetod.Add("23,00.03.22.00.00.255,02", analysis23_00_00_22_00_00_255_02);
            dictayDecoderMetod.Add("23,00.03.22.00.00.255,03", analysis23_00_00_22_00_00_255_03);
            dictayDecoderMetod.Add("23,00.03.22.00.00.255,04", analysis23_00_00_22_00_00_255_03);
            dictayDecoderMetod.Add("23,00.03.22.00.00.255,05", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.03.22.00.00.255,06", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.03.22.00.00.255,07", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.03.22.00.00.255,08", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.03.22.00.00.255,09", analysis23_00_00_22_00_00_255_05);

            dictayDecoderMetod.Add("23,00.04.22.00.00.255,01", analysis23_00_00_22_00_00_255_01);
            dictayDecoderMetod.Add("23,00.04.22.00.00.255,02", analysis23_00_00_22_00_00_255_02);
            dictayDecoderMetod.Add("23,00.04.22.00.00.255,03", analysis23_00_00_22_00_00_255_03);
            dictayDecoderMetod.Add("23,00.04.22.00.00.255,04", analysis23_00_00_22_00_00_255_03);
            dictayDecoderMetod.Add("23,00.04.22.00.00.255,05", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.04.22.00.00.255,06", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.04.22.00.00.255,07", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.04.22.00.00.255,08", analysis23_00_00_22_00_00_255_05);
            dictayDecoderMetod.Add("23,00.04.22.00.00.255,09", analysis23_00_00_22_00_00_255_05);

            return dictayDecoderMetod;
        }

        public override Dictionary<string, string> createdictayNameParameters()
        {
            // Lists exactly the keys of createDictayDecoderMetod, so every decodable key also has
            // a name. The name for a given attribute number is the same in all five groups.
            dictayNameParameters = new Dictionary<string, string>();



            dictayNameParameters.Add("23,00.00.22.00.00.255,01", "Логическое имя");
            dictayNameParameters.Add("23,00.00.22.00.00.255,02", "Скорость связи");
            dictayNameParameters.Add("23,00.00.22.00.00.255,03", "Размер окна передачи");
            dictayNameParameters.Add("23,00.00.22.00.00.255,04", "Размер окна приема");
            dictayNameParameters.Add("23,00.00.22.00.00.255,05", "Максимальная число байт во фрейме передачи");
            dictayNameParameters.Add("23,00.00.22.00.00.255,06", "Максимальная число байт во фрейме приема");
            dictayNameParameters.Add("23,00.00.22.00.00.255,07", "таймаут между октетами");
            dictayNameParameters.Add("23,00.00.22.00.00.255,08", "тайм-аут неактивности");
            dictayNameParameters.Add("23,00.00.22.00.00.255,09", "адрес счетчика");

            dictayNameParameters.Add("23,00.01.22.00.00.255,01", "Логическое имя");
            dictayNameParameters.Add("23,00.01.22.00.00.255,02", "Скорость связи");
            dictayNameParameters.Add("23,00.01.22.00.00.255,03", "Размер окна передачи");
            dictayNameParameters.Add("23,00.01.22.00.00.255,04", "Размер окна приема");
            dictayNameParameters.Add("23,00.01.22.00.00.255,05", "Максимальная число байт во фрейме передачи");
            dictayNameParameters.Add("23,00.01.22.00.00.255,06", "Максимальная число байт во фрейме приема");
            dictayNameParameters.Add("23,00.01.22.00.00.255,07", "таймаут между октетами");
            dictayNameParameters.Add("23,00.01.22.00.00.255,08", "тайм-аут неактивности");
            dictayNameParameters.Add("23,00.01.22.00.00.255,09", "адрес счетчика");

            dictayNameParameters.Add("23,00.02.22.00.00.255,01", "Логическое имя");
            dictayNameParameters.Add("23,00.02.22.00.00.255,02", "Скорость связи");
            dictayNameParameters.Add("23,00.02.22.00.00.255,03", "Размер окна передачи");
            dictayNameParameters.Add("23,00.02.22.00.00.255,04", "Размер окна приема");
            dictayNameParameters.Add("23,00.02.22.00.00.255,05", "Максимальная число байт во фрейме передачи");
            dictayNameParameters.Add("23,00.02.22.00.00.255,06", "Максимальная число байт во фрейме приема");
            dictayNameParameters.Add("23,00.02.22.00.00.255,07", "таймаут между октетами");
            dictayNameParameters.Add("23,00.02.22.00.00.255,08", "тайм-аут неактивности");
            dictayNameParameters.Add("23,00.02.22.00.00.255,09", "адрес счетчика");

            dictayNameParameters.Add("23,00.03.22.00.00.255,01", "Логическое имя");
            dictayNameParameters.Add("23,00.03.22.00.00.255,02", "Скорость связи");
            dictayNameParameters.Add("23,00.03.22.00.00.255,03", "Размер окна передачи");
            dictayNameParameters.Add("23,00.03.22.00.00.255,04", "Размер окна приема");
            dictayNameParameters.Add("23,00.03.22.00.00.255,05", "Максимальная число байт во фрейме передачи");
            dictayNameParameters.Add("23,00.03.22.00.00.255,06", "Максимальная число байт во фрейме приема");
            dictayNameParameters.Add("23,00.03.22.00.00.255,07", "таймаут между октетами");
            dictayNameParameters.Add("23,00.03.22.00.00.255,08", "тайм-аут неактивности");
            dictayNameParameters.Add("23,00.03.22.00.00.255,09", "адрес счетчика");

            dictayNameParameters.Add("23,00.04.22.00.00.255,01", "Логическое имя");
            dictayNameParameters.Add("23,00.04.22.00.00.255,02", "Скорость связи");
            dictayNameParameters.Add("23,00.04.22.00.00.255,03", "Размер окна передачи");
            dictayNameParameters.Add("23,00.04.22.00.00.255,04", "Размер окна приема");
            dictayNameParameters.Add("23,00.04.22.00.00.255,05", "Максимальная число байт во фрейме передачи");
            dictayNameParameters.Add("23,00.04.22.00.00.255,06", "Максимальная число байт во фрейме приема");
            dictayNameParameters.Add("23,00.04.22.00.00.255,07", "таймаут между октетами");
            dictayNameParameters.Add("23,00.04.22.00.00.255,08", "тайм-аут неактивности");
            dictayNameParameters.Add("23,00.04.22.00.00.255,09", "адрес счетчика");

            return dictayNameParameters;
        }

        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetodToMetod()
        {
            // Nothing in this class adds entries, so metodDecoder with typeRequest 0 finds no key
            // here.
            dictayDecoderMetodToMetod = new Dictionary<string, dgDecoderMetod>();
            return dictayDecoderMetodToMetod;
        }

        public override Dictionary<string, string> createdictayNameParametersToMetod()
        {
            // Nothing in this class adds entries, so metodNameParametersToMetod with typeRequest 0
            // returns string.Empty.
            dictayNameParametersToMetod = new Dictionary<string, string>();
            return dictayNameParametersToMetod;
        }



        /// <summary>
        /// Indexed by the second payload byte in analysis23_00_00_22_00_00_255_02: index 0 gives
        /// "300", 5 gives "9600" and 9 gives "115200". An index of 10 or more throws
        /// IndexOutOfRangeException, which that method's catch turns into an empty string.
        /// </summary>
        public static readonly string[] baudRate = { "300", "600", "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" };


        /// <summary>
        /// Decoder for attribute 01 responses. After the shared checks it accepts only an
        /// eight-byte payload and returns part of it as raw hex text, with no numeric conversion.
        /// </summary>
        public string analysis23_00_00_22_00_00_255_01(string answer)
        {
            var str1 = string.Empty;
            // Spaces are removed first, so every offset below counts hex characters, two per byte.
            answer = answer.Replace(" ", "");
            try
            {
                var flag = answer.IndexOf("E6E700");
                // IndexOf returns -1 when the marker is absent. The <= 0 test also rejects a
                // marker found at position 0.
                if (flag <= 0) { return "NOT FOUND  E6E700"; }
                int length = answer.Length;
                int num = 0;
                num = answer.IndexOf(BasicClass.titleNormalAnswer);
                // The title must also sit past position 0, because all payload offsets are
                // measured from it.
                if (num <= 0) { return "NOT FOUND TITLE RESPONSE"; }
                // The two characters six positions after the title start hold the status byte. A
                // non-zero status is returned with its decimal value appended, and no payload is
                // decoded.
                if (BasicClass.str_To_Byte(answer.Substring(num + 6, 2))[0] != 0)
                    return "ERROR RESPONSE" + BasicClass.str_To_Byte(answer.Substring(num + 6, 2))[0];

                string str = string.Empty;
                // The payload starts right after the status byte (num + 8) and ends six characters
                // before the end. Example: num 10 and a 40-character answer give a start of 18 and
                // a length of 40 - 10 - 8 - 6 = 16. A shorter answer gives a negative length, and
                // the exception ends in the catch.
                str = answer.Substring(num + 6 + 2, answer.Length - num - 6 - 2 - 6);
                if (str.Length == 16)
                    str = str.Substring(4, str.Length - 4);
                else
                    return "ERROR DECODING  NOT FOUND ANSWER";
                return str;
            }
            catch
            {
                // Any exception, whether from Substring or str_To_Byte, yields an empty string
                // rather than an error text.
                return "";
            }
        }

        /// <summary>
        /// Uses the same checks as the other decoders, but accepts any positive, even payload
        /// length instead of a fixed one. It decodes a number only when the payload is exactly
        /// three bytes.
        /// </summary>
        public string analysis23_00_00_22_00_00_255_08(string answer)
        {
            var str1 = string.Empty;
            answer = answer.Replace(" ", "");
            try
            {
                var flag = answer.IndexOf("E6E700");
                if (flag <= 0) { return "NOT FOUND  E6E700"; }
                int length = answer.Length;
                int num = 0;
                num = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (num <= 0) { return "NOT FOUND title response"; }
                if (BasicClass.str_To_Byte(answer.Substring(num + 6, 2))[0] != 0)
                    return "ERROR RESPONSE";

                string str = string.Empty;
                // max2 is the payload length in characters. Requiring it to be even keeps the
                // payload in whole bytes for str_To_Byte.
                int max2 = length - 6 - num - 8;
                if ((max2 > 0) && (max2 % 2 == 0))
                    str = answer.Substring(num + 8, length - 6 - num - 8);
                
                else
                    return "ERROR DECODING  NOT FOUND ANSWER";

                var list = str_To_Byte(str);
                // The last two of the three bytes are combined high byte first. Example: payload
                // "120384" gives bytes 0x12, 0x03, 0x84, so 3 * 256 + 132 = 900 and the result is
                // "900". Any other byte count returns the payload hex unchanged.
                if (list.Count == 3)
                {
                    int maxSecond = list[1] * 256 + list[2];
                    // Also stores the value in the shared static BasicClass.maxSecond, where code
                    // outside this method can read the most recently decoded value.
                    BasicClass.maxSecond = maxSecond;
                    return maxSecond.ToString();
                }

                return str;
            }
            catch (System.SystemException exception)
            {
                // Unlike the other decoders, this one reports the exception message, source and
                // stack trace in its result string.
                return "ERROR DECODING : " + exception.Message + " " + exception.Source + " " + exception.StackTrace.ToString();
            }
        }

        /// <summary>
        /// Returns string.Empty without reading the response.
        /// </summary>
        public string analysis23__(string answer)
        {

            var str1 = string.Empty;

            return string.Empty;
        }


        // скорость связи
        public string analysis23_00_00_22_00_00_255_02(string answer)
        {
            var str1 = string.Empty;
            answer = answer.Replace(" ", "");
            try
            {
                var flag = answer.IndexOf("E6E700");
                if (flag <= 0) { return "NOT FOUND  E6E700"; }
                int length = answer.Length;
                int num = 0;
                num = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (num <= 0) { return "NOT FOUND TITLE RESPONSE"; }
                if (BasicClass.str_To_Byte(answer.Substring(num + 6, 2))[0] != 0)
                    return "ERROR RESPONSE" + BasicClass.str_To_Byte(answer.Substring(num + 6, 2))[0];

                string str = string.Empty;
                str = answer.Substring(num + 6 + 2, answer.Length - num - 6 - 2 - 6);
                // Accepts only a two-byte payload. The second byte, passed through HexToInt,
                // indexes baudRate: payload "1605" gives index 5 and returns "9600".
                if (str.Length == 4)
                {
                    var part1 = BasicClass.HexToInt(str.Substring(0, 2));
                    var part2 = BasicClass.HexToInt(str.Substring(2, 2));
                    str = baudRate[part2];
                }
                else
                    return "ERROR DECODING  NOT FOUND ANSWER";
                return str;
            }
            catch
            {
                return "";
            }
        }

        public string analysis23_00_00_22_00_00_255_03(string answer)
        {
            var str1 = string.Empty;
            answer = answer.Replace(" ", "");
            try
            {
                var flag = answer.IndexOf("E6E700");
                if (flag <= 0) { return "NOT FOUND  E6E700"; }
                int length = answer.Length;
                int num = 0;
                num = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (num <= 0) { return "NOT FOUND TITLE RESPONSE"; }
                if (BasicClass.str_To_Byte(answer.Substring(num + 6, 2))[0] != 0)
                    return "ERROR RESPONSE" + BasicClass.str_To_Byte(answer.Substring(num + 6, 2))[0];

                string str = string.Empty;
                str = answer.Substring(num + 6 + 2, answer.Length - num - 6 - 2 - 6);
                // Accepts only a two-byte payload and returns the second byte as decimal text.
                // Example: payload "0107" returns "7".
                if (str.Length == 4)
                {
                    var part1 = BasicClass.HexToInt(str.Substring(0, 2));
                    var part2 = BasicClass.HexToInt(str.Substring(2, 2));
                    str = part2.ToString();
                }
                else
                    return "ERROR DECODING  NOT FOUND ANSWER";
                return str;
            }
            catch
            {
                return "";
            }  
        }

        public string analysis23_00_00_22_00_00_255_05(string answer)
        {
            var str1 = string.Empty;
            answer = answer.Replace(" ", "");
            try
            {
                var flag = answer.IndexOf("E6E700");
                if (flag <= 0) { return "NOT FOUND  E6E700"; }
                int length = answer.Length;
                int num = 0;
                num = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (num <= 0) { return "NOT FOUND TITLE RESPONSE"; }
                if (BasicClass.str_To_Byte(answer.Substring(num + 6, 2))[0] != 0)
                    return "ERROR RESPONSE" + BasicClass.str_To_Byte(answer.Substring(num + 6, 2))[0];

                string str = string.Empty;
                str = answer.Substring(num + 6 + 2, answer.Length - num - 6 - 2 - 6);
                // Accepts only a three-byte payload. The last four characters go to HexToInt as
                // one value, and the result is returned as text. Example: payload "120009" passes
                // "0009" and returns "9".
                if (str.Length == 6)
                {
                    var part1 = BasicClass.HexToInt(str.Substring(0, 2));
                    var part2 = BasicClass.HexToInt(str.Substring(2, 4));
                    str = part2.ToString();
                }
                else
                    return "ERROR DECODING  NOT FOUND ANSWER";
                return str;
            }
            catch
            {
                // Wrong lengths are caught above, so this catch handles only exceptions from
                // Substring or the conversions, returning an empty string.
                return "";
            }
        }







    }
}
