/*
 * Decodes meter replies for the clock object 08,00.00.01.00.00.255 (and names a few related codes)
 * from hex text into readable strings. createAllDictionary builds four lookup tables: a decoder
 * table and a name table for reads, and a decoder table and a name table for method calls.
 * metodDecoder and metodNameParametersToMetod pick between them by typeRequest. Each analysis
 * method takes the raw hex reply and strips spaces. It requires the "E6E700" marker, finds a
 * header from BasicClass, checks a zero status byte and then reads fields at fixed character
 * offsets after the header. Failures come back as text messages rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using DefinitionLibrary;
namespace DecoderLibrary
{
    /// <summary>
    /// decoderClassid8 class manages attribute specific methods 
    /// (Object identification system IC: 008.)
    /// </summary>
    public class decoderClassid8 : abstraсtDecoderClass
    {
        #region Class variables

        /// <summary>
        /// Словарь названий параметров.
        /// </summary>
        Dictionary<string, string> dictayNameParameters;
        /// <summary>
        /// Словарь стандартизованных  функций расшифровки очетов.
        /// </summary>
        Dictionary<string, dgDecoderMetod> dictayDecoderMetod;

        #endregion
        /// <summary>
        /// Name table for method calls, keyed like the read tables; it is filled only by
        /// createdictayNameParametersToMetod.
        /// </summary>
        public Dictionary<string, string> dictayNameParametersToMetod;
        /// <summary>
        /// Словарь стандартизованных  функций расшифровки очетов.
        /// </summary>
        public Dictionary<string, dgDecoderMetod> dictayDecoderMetodToMetod;

        /// <summary>
        /// Leaves all four dictionaries null; createAllDictionary must run before either lookup
        /// method, or their foreach loops throw NullReferenceException.
        /// </summary>
        public decoderClassid8()
        {

        }

        /// <summary>
        /// Builds the read tables first and then the method-call tables; each create method
        /// replaces its dictionary with a new one, so calling this again discards earlier contents.
        /// </summary>
        public override void createAllDictionary()
        {
            createDictayDecoderMetod();
            createdictayNameParameters();

            createDictayDecoderMetodToMetod();
            createdictayNameParametersToMetod();

        }
        #region  Methods  

        /// <summary>
        /// метод возвращает метод расшифровки по x- используемый в запросе как 
        /// ключ сответствия метода расшифровки параметру опроса 
        /// </summary>
        /// <returns> возвращает делегат метода расшифровки параметра</returns>
        public override dgDecoderMetod metodDecoder(string x, int typeRequest)
        {
            // typeRequest 1 searches the read decoders; the key must match exactly, including the
            // trailing attribute number such as ",02".
            if (typeRequest == 1)
                foreach (KeyValuePair<string, dgDecoderMetod> pair in dictayDecoderMetod)
                {
                    if (pair.Key == x) { return pair.Value; }
                }
            // typeRequest 0 searches the method-call decoders; these ifs are independent, so any
            // other typeRequest value skips both loops.
            if (typeRequest == 0)
                foreach (KeyValuePair<string, dgDecoderMetod> pair in dictayDecoderMetodToMetod)
                {
                    if (pair.Key == x) { return pair.Value; }
                }

            // Returned for an unknown key or a typeRequest other than 0 or 1, so callers must
            // check for null before invoking the delegate.
            return null;

        }

        /// <summary>
        /// метод возвращает название  параметра по x- используемый в запросе как 
        /// ключ сответствия  параметру опроса 
        /// </summary>
        /// <returns> возвращает название параметра</returns> 
        public override string metodNameParametersToMetod(string x, int typeRequest)
        {
            // Same selection as metodDecoder: 1 picks the read names and 0 picks the method names.
            if (typeRequest == 1)
                foreach (KeyValuePair<string, string> pair in dictayNameParameters)
                {
                    if (pair.Key == x) { return pair.Value; }
                }
            if (typeRequest == 0)
                foreach (KeyValuePair<string, string> pair in dictayNameParametersToMetod)
                {
                    if (pair.Key == x) { return pair.Value; }
                }
            // An unknown key or typeRequest gives an empty string, not null.
            return string.Empty;

        }

        /// <summary>
        /// Создает словарь стандартизованных  функций расшифровки очетов.
        /// </summary>
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetod()
        {
            // Each key is written as class id, logical name and attribute, separated by commas;
            // Add throws ArgumentException on a duplicate key.
            dictayDecoderMetod = new System.Collections.Generic.Dictionary<string, dgDecoderMetod>();

            dictayDecoderMetod.Add("08,00.00.01.00.00.255,02", analysis08_00_00_01_00_00_255_02);
            dictayDecoderMetod.Add("08,00.00.01.00.00.255,03", analysis08_00_00_01_00_00_255_03);
            dictayDecoderMetod.Add("08,00.00.01.00.00.255,04", analysis08_00_00_01_00_00_255_04);
            dictayDecoderMetod.Add("08,00.00.01.00.00.255,05", analysis08_00_00_01_00_00_255_05);
            // Attribute 06 has no decoder of its own and shares the one for 05, which returns the
            // raw octet string.
            dictayDecoderMetod.Add("08,00.00.01.00.00.255,06", analysis08_00_00_01_00_00_255_05);
            dictayDecoderMetod.Add("08,00.00.01.00.00.255,07", analysis08_00_00_01_00_00_255_07);
            // Attribute 08 shares the attribute-07 decoder, which returns a single byte as a
            // decimal number.
            dictayDecoderMetod.Add("08,00.00.01.00.00.255,08", analysis08_00_00_01_00_00_255_07);
            dictayDecoderMetod.Add("08,00.00.01.00.00.255,09", analysis08_00_00_01_00_00_255_09);
            return dictayDecoderMetod;
        }

        /// <summary>
        /// Создает словарь названий параметров.
        /// </summary>
        public override Dictionary<string, string> createdictayNameParameters()
        {
            dictayNameParameters = new System.Collections.Generic.Dictionary<string, string>();
            dictayNameParameters.Add("08,00.00.01.00.00.255,02", "Дата/Время ");
            dictayNameParameters.Add("08,00.00.01.00.00.255,03", "Часовой пояс ");
            dictayNameParameters.Add("08,00.00.01.00.00.255,04", "Статус ");/*стататус перет. зима.лето*/
            dictayNameParameters.Add("08,00.00.01.00.00.255,05", "Переход на летнее время");
            dictayNameParameters.Add("08,00.00.01.00.00.255,06", "Переход на зимнее время ");
            dictayNameParameters.Add("08,00.00.01.00.00.255,07", "Летнее смещение");
            dictayNameParameters.Add("08,00.00.01.00.00.255,08", "Разрешено летнее смещение ");
            dictayNameParameters.Add("08,00.00.01.00.00.255,09", "Способ синхронизации");

            // These two keys have names but no entry in the decoder table, so metodDecoder returns
            // null for them.
            dictayNameParameters.Add("08,00.00.00.09.01.255,03", "Не удалось идентифицировать локальную дату");
            dictayNameParameters.Add("08,00.00.00.09.02.255,03", "Не удалось идентифицировать локальное время");

            return dictayNameParameters;
        }

        /// <summary>
        /// Создает словарь стандартизованных  функций расшифровки очетов.
        /// </summary>
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetodToMetod()
        {
            // Only method 02 has a decoder here, so metodDecoder with typeRequest 0 returns null
            // for method codes 01 and 03–06 even though they have names.
            dictayDecoderMetodToMetod = new System.Collections.Generic.Dictionary<string, dgDecoderMetod>();
            dictayDecoderMetodToMetod.Add("08,00.00.01.00.00.255,02", analysisMetod08_00_00_01_00_00_255_02);


            return dictayDecoderMetodToMetod;
        }

        /// <summary>
        /// Создает словарь названий параметров.
        /// </summary>
        public override Dictionary<string, string> createdictayNameParametersToMetod()
        {
            // Keys reuse the read-key format, but the last field is a method number; ",02" is
            // therefore a different thing here than in the read tables.
            dictayNameParametersToMetod = new System.Collections.Generic.Dictionary<string, string>();
            dictayNameParametersToMetod.Add("08,00.00.01.00.00.255,01", "Подстойка к четверти часа");
            dictayNameParametersToMetod.Add("08,00.00.01.00.00.255,02", "Подстойка к измерительному периоду");
            dictayNameParametersToMetod.Add("08,00.00.01.00.00.255,03", "Подстойка к минуте");
            dictayNameParametersToMetod.Add("08,00.00.01.00.00.255,04", "Подстойка к установке времени");
            dictayNameParametersToMetod.Add("08,00.00.01.00.00.255,05", "Задание установки времени");
            dictayNameParametersToMetod.Add("08,00.00.01.00.00.255,06", "Сдвиг времени");

            return dictayNameParametersToMetod;
        }


        /// <summary>
        /// расшифовка показания OBIS «Дата и время счетчика» 
        /// </summary>
        /// <param name="answer"> код ответа счетчика </param>
        public string analysis08_00_00_01_00_00_255_02(string answer)
        {
            // Flow shared by the read decoders: find the marker, find the header, check the status
            // byte, then parse.
            string str_Decoder = string.Empty;
            answer = answer.Replace(" ", "");
            try
            {
                // IndexOf returns -1 when the marker is absent; "<= 0" also rejects it at position
                // 0.
                if (answer.IndexOf("E6E700") <= 0) { return ("NOT FOUND  E6E700"); }
                int x = 0;
                // x is the character index of the header; later offsets count from it, with the
                // status byte at x+6 and data from x+8.
                x = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (x <= 0) { return ("NOT FOUND title response"); }
                // A non-zero status byte means the meter refused the read, so no data is parsed.
                if (BasicClass.str_To_Byte(answer.Substring(x + 6, 2))[0] != 0) { return ("ERROR RESPONSE"); }
                // Takes the text from x+8 and drops the last six characters of the reply, so
                // trailing bytes are never treated as date fields.
                string strAll = answer.Substring(x + 8, answer.Length - x - 8 - 6);

                // The value must start with tag "09" and then length byte "0C" (12); anything else
                // is reported rather than parsed.
                if (strAll.Substring(0, 2) != "09") { return (" INVALID FORMAT RESPONSE"); }
                if (strAll.Substring(2, 2) != "0C") { return (" incorrect response length"); }
                // After the two header bytes the date runs in order: four hex characters of year,
                // then one byte each for month, day, weekday, hour, minute and second.
                strAll = strAll.Substring(4, strAll.Length - 4);
                string strYear = strAll.Substring(0, 4);
                string strMonth = strAll.Substring(4, 2);
                string strDay = strAll.Substring(6, 2);
                string strDayOfWeek = strAll.Substring(8, 2);
                string strHours = strAll.Substring(10, 2);
                string strMinutes = strAll.Substring(12, 2);
                string strSeconds = strAll.Substring(14, 2);
                strAll.Substring(16, 2);
                int year = (int)BasicClass.HexToInt(strYear);
                int month = (int)BasicClass.HexToInt(strMonth);
                int day_of_month = (int)BasicClass.HexToInt(strDay);
                BasicClass.HexToInt(strDayOfWeek);// игнорируется
                int hours = (int)BasicClass.HexToInt(strHours);
                int minutes = (int)BasicClass.HexToInt(strMinutes);
                int seconds = (int)BasicClass.HexToInt(strSeconds);
                // The DateTime constructor throws on out-of-range parts, such as month 0 or hour
                // 24; the catch then returns an empty string.
                DateTime dateObis = new System.DateTime(year, month, day_of_month, hours, minutes, seconds);

                // The result uses the current culture's date format, so the same reply can produce
                // different text on different machines.
                return (dateObis.ToString());

            }
            catch
            {
                // Unlike the other decoders, any failure here, including a short reply, yields an
                // empty string with no error text.
                return (string.Empty);
            }

        }

        /// <summary> 
        /// расшифовка bool ответа на запрос записи показания OBIS «дата и время счетчика» 
        /// </summary>
        public string analysisMetod08_00_00_01_00_00_255_02(string answer)
        {
            string strings = string.Empty;
            answer = answer.Replace(" ", "");
            try
            {
                if (answer.IndexOf("E6E700") <= 0) { return ("NOT FOUND  E6E700"); }
                int x = 0;
                // Looks for a different header, titleNormalActionRequest, because this decodes the
                // reply to a method call, not a read.
                x = answer.IndexOf(BasicClass.titleNormalActionRequest);
                if (x <= 0) { return ("NOT FOUND titleNormalActionRequest"); }

                if (BasicClass.str_To_Byte(answer.Substring(x + 6, 2))[0] != 0) { return ("ERROR RESPONSE"); }
                // On success this always returns the two status characters, whose byte value is
                // zero; a non-zero status returns "ERROR RESPONSE" instead.
                return (answer.Substring(x + 6, 2));
            }
            catch (SystemException x1)
            {
                // Exception text includes the stack trace, so callers see the failure as a long
                // string, not as an exception.
                return ("ERROR DECODING SET TIME: " + x1.Message + " " + x1.Source + " " + x1.StackTrace.ToString());
            }


        }

        /// <summary>
        /// расшифовка показания OBIS «Часовой пояс»
        /// </summary>
        /// <param name="answer"> код ответа счетчика </param>
        public string analysis08_00_00_01_00_00_255_03(string answer)
        {
            string str_Decoder = string.Empty;
            answer = answer.Replace(" ", "");
            try
            {
                if (answer.IndexOf("E6E700") <= 0) { return ("NOT FOUND  E6E700"); }
                int x = 0;
                x = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (x <= 0) { return ("NOT FOUND title response"); }
                if (BasicClass.str_To_Byte(answer.Substring(x + 6, 2))[0] != 0) { return ("ERROR RESPONSE"); }
                // The value at x+8 must carry tag "10"; two data bytes follow at x+10 and x+12.
                if (answer.Substring(x + 8, 2) != "10") { return (" INVALID FORMAT RESPONSE"); }
                // Needs four hex characters (two bytes) after the tag; without them the method
                // reports a length error.
                if (x + 14 > answer.Length) { return ("incorrect response length"); }
                BasicClass.HexToInt(answer.Substring(x + 10, 2));
                // The pair "8000" is returned as it stands rather than converted to a number.
                if (answer.Substring(x + 10, 4) == "8000")
                {
                    return ("8000");
                }
                byte b1 = ((byte)BasicClass.HexToInt(answer.Substring(x + 10, 2)));
                byte b2 = ((byte)BasicClass.HexToInt(answer.Substring(x + 12, 2)));
                // The two bytes form a big-endian 16-bit value, and the short cast keeps its sign:
                // bytes FF and C4 give 0xFFC4, which becomes -60.
                int timeShift = ((short)((b1 << 8) | b2));

                return (timeShift.ToString());

            }
            catch (SystemException x1)
            {
                return ("ERROR DECODING TIMEZONE: " + x1.Message + " " + x1.Source + " " + x1.StackTrace.ToString());
            }

        }

        /// <summary>
        /// расшифовка показания OBIS «Статус»
        /// </summary>
        public string analysis08_00_00_01_00_00_255_04(string answer)
        {
            string str_Decoder = string.Empty;
            answer = answer.Replace(" ", "");
            try
            {
                if (answer.IndexOf("E6E700") <= 0) { return ("NOT FOUND  E6E700"); }
                int x = 0;
                x = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (x <= 0) { return ("NOT FOUND title response"); }
                if (BasicClass.str_To_Byte(answer.Substring(x + 6, 2))[0] != 0) { return ("ERROR RESPONSE"); }
                int n;
                // n holds the tag byte at x+8, but the result does not depend on it.
                n = BasicClass.str_To_Byte(answer.Substring(x + 8, 2))[0];

                if (x + 4 > answer.Length) { return ("incorrect response length"); }

                // Only the top bit of the byte at x+10 is used: 0x80 gives "Летнее время", 0x00 or
                // 0x7F gives "Зимнее время".
                if ((BasicClass.str_To_Byte(answer.Substring(x + 10, 2))[0] & 0x80) >= 0x80)
                {
                    return ("Летнее время");
                }
                else
                {
                    return ("Зимнее время");
                }

            }
            catch (SystemException x1)
            {
                // The message says TIMEZONE even though this decodes the status; the 05, 07 and 09
                // decoders also use this prefix.
                return ("ERROR DECODING TIMEZONE: " + x1.Message + " " + x1.Source + " " + x1.StackTrace.ToString());
            }

        }


        /// <summary>
        /// расшифовка показания OBIS «Переход на летнее/зимнее время»
        /// </summary>
        public string analysis08_00_00_01_00_00_255_05(string answer)
        {
            string str_Decoder = string.Empty;
            answer = answer.Replace(" ", "");

            try
            {
                if (answer.IndexOf("E6E700") <= 0) { return ("NOT FOUND  E6E700"); }
                int x = 0;
                x = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (x <= 0) { return ("NOT FOUND title response"); }
                if (BasicClass.str_To_Byte(answer.Substring(x + 6, 2))[0] != 0) { return ("ERROR RESPONSE"); }
                int n;
                // The byte at x+8 is read into n but not used.
                n = BasicClass.str_To_Byte(answer.Substring(x + 8, 2))[0];
                byte m;
                // The byte at x+10 is taken as the length m of the value in bytes; the value's hex
                // text starts at x+12.
                m = BasicClass.str_To_Byte(answer.Substring(x + 10, 2))[0];
                // Each byte is two hex characters, so the reply must have 2*m characters after
                // x+12; for m = 12 that is 24 characters.
                if (x + 12 + 2 * m > answer.Length) { return ("incorrect response length"); }

                // The whole m-byte octet string, as hex text.
                string strRezult = answer.Substring(x + 12, 2 * m).ToString();
                return (strRezult);
            }
            catch (SystemException x1)
            {
                return ("ERROR DECODING TIMEZONE: " + x1.Message + " " + x1.Source + " " + x1.StackTrace.ToString());
            }

        }

        /// <summary>
        /// расшифовка показания OBIS «Способ синхронизации»
        /// </summary>
        public string analysis08_00_00_01_00_00_255_09(string answer)
        {
            string str_Decoder = string.Empty;
            answer = answer.Replace(" ", "");

            try
            {
                if (answer.IndexOf("E6E700") <= 0) { return ("NOT FOUND  E6E700"); }
                int x = 0;
                x = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (x <= 0) { return ("NOT FOUND title response"); }
                if (BasicClass.str_To_Byte(answer.Substring(x + 6, 2))[0] != 0) { return ("ERROR RESPONSE"); }
                int n;
                n = BasicClass.str_To_Byte(answer.Substring(x + 8, 2))[0];
                byte m;
                m = BasicClass.str_To_Byte(answer.Substring(x + 10, 2))[0];
                // The byte m at x+10 indexes BasicClass.clock_base; values 0–5 are looked up, and
                // 6 or above returns an empty string.
                if (m < 6)
                {
                    str_Decoder = BasicClass.clock_base[m];
                }

                return (str_Decoder);
            }
            catch (SystemException x1)
            {
                return ("ERROR DECODING TIMEZONE: " + x1.Message + " " + x1.Source + " " + x1.StackTrace.ToString());
            }

        }


        /// <summary>
        /// расшифовка показания OBIS летнего смещения
        /// </summary>
        public string analysis08_00_00_01_00_00_255_07(string answer)
        {
            string str_Decoder = string.Empty;
            answer = answer.Replace(" ", "");

            try
            {
                if (answer.IndexOf("E6E700") <= 0) { return ("NOT FOUND  E6E700"); }
                int x = 0;
                x = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (x <= 0) { return ("NOT FOUND title response"); }
                if (BasicClass.str_To_Byte(answer.Substring(x + 6, 2))[0] != 0) { return ("ERROR RESPONSE"); }
                int n;
                n = BasicClass.str_To_Byte(answer.Substring(x + 8, 2))[0];
                byte m;
                // Only the single byte at x+10 is read; no length check is made, so a short reply
                // reaches the catch through Substring.
                m = BasicClass.str_To_Byte(answer.Substring(x + 10, 2))[0];

                // The byte is returned as a decimal number, so a byte 3C gives "60".
                return m.ToString();
            }
            catch (SystemException x1)
            {
                return ("ERROR DECODING TIMEZONE: " + x1.Message + " " + x1.Source + " " + x1.StackTrace.ToString());
            }

        }
        #endregion



    }
}
