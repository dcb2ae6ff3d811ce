/*
 * Decodes device responses for the requests keyed "20,00.00.13.00.00.255,01" through ",10" into
 * strings. createAllDictionary fills a key-to-parser table and a key-to-name table, and
 * metodDecoder or metodNameParametersToMetod look a key up so the caller can run the returned
 * delegate on a raw hex answer. Every parser strips spaces, requires "E6E700" after index 0, then
 * finds BasicClass marker strings and reads fixed-width hex fields at offsets from them. Active
 * and passive variants of each attribute share one parser. The two ToMetod tables are created
 * empty, so lookups with typeRequest 0 find nothing.
 */
namespace DecoderLibrary
{
    using System;
    using System.Collections.Generic;
    using DefinitionLibrary;

    public class DecoderClassId20: abstraсtDecoderClass
    {
        #region защищенные поля
        /// <summary>
        /// Key-to-name table used when typeRequest is 1; createdictayNameParameters fills it with
        /// the same ten keys as dictayDecoderMetod.
        /// </summary>
        private Dictionary<string, string> dictayNameParameters; //!< массив наименований обьектов интерфейса календаря при запросе

        /// <summary>
        /// Key-to-parser table used when typeRequest is 1; several keys share one delegate, e.g.
        /// 01, 02 and 06 all map to analysis20_00_00_13_00_00_255_01.
        /// </summary>
        private Dictionary<string, dgDecoderMetod> dictayDecoderMetod; //!< массив наименований обьектов интерфейса при запросе

        #endregion

        #region публичные поля

        /// <summary>
        /// массив наименований обьектов интерфейса 
        /// </summary>
        public Dictionary<string, string> dictayNameParametersToMetod;

        /// <summary>
        /// массив наименований обьектов интерфейса в виде метода
        /// </summary>
        public Dictionary<string, dgDecoderMetod> dictayDecoderMetodToMetod;
        #endregion

        /// <summary>
        /// All four tables stay null until createAllDictionary runs, and both lookup methods
        /// enumerate them, so a lookup made before that throws NullReferenceException.
        /// </summary>
        public DecoderClassId20()
        {
            
        }

        public override void createAllDictionary()
        {
            // The four builders do not depend on each other, so their order does not matter. Each
            // one replaces its table with a new instance, so a second createAllDictionary call
            // does not raise duplicate-key errors from Add.
            this.createDictayDecoderMetod();
            this.createdictayNameParameters();
            this.createDictayDecoderMetodToMetod();
            this.createdictayNameParametersToMetod();
        }

        /// <summary>
        /// Метод возвращает метод декодирования
        /// </summary>
        /// <param name="x">Код запроса</param>
        /// <param name="typeRequest">Тип вопроса при запросе на метод 1 - запрос с параметром, 0 - запрос на метод</param>
        /// <returns>Метод декодирования</returns>
        public override dgDecoderMetod metodDecoder(string x, int typeRequest)
        {
            // Scans the entries and compares keys with ordinal string ==, so the key must match
            // exactly, including the leading zeros and the separators.
            if (typeRequest == 1)
            {
                foreach (KeyValuePair<string, dgDecoderMetod> item in this.dictayDecoderMetod)
                {
                    if (item.Key == x)
                    {
                        return item.Value;
                    }
                }
            }

            // This table is left empty by createDictayDecoderMetodToMetod, so as the tables stand
            // this branch never returns a delegate.
            if (typeRequest == 0)
            {
                foreach (KeyValuePair<string, dgDecoderMetod> item in this.dictayDecoderMetodToMetod)
                {
                    if (item.Key == x)
                    {
                        return item.Value;
                    }
                }
            }

            // An unknown key, or any typeRequest other than 0 or 1, yields null, so callers must
            // check before they invoke the result.
            return null;
        }

        /// <summary>
        /// Метод возвращает наименование запрашиваемого параметра
        /// </summary>
        /// <param name="x">Код запроса</param>
        /// <param name="typeRequest">Тип вопроса при запросе на метод 1 - запрос с параметром, 0 - запрос на метод</param>
        /// <returns>Наименование запроса</returns>
        public override string metodNameParametersToMetod(string x, int typeRequest)
        {
            // Uses the same two-table selection as metodDecoder, applied to the name tables.
            if (typeRequest == 1)
            {
                foreach (KeyValuePair<string, string> item in this.dictayNameParameters)
                {
                    if (item.Key == x)
                    {
                        return item.Value;
                    }
                }
            }

            if (typeRequest == 0)
            {
                foreach (KeyValuePair<string, string> item in this.dictayNameParametersToMetod)
                {
                    if (item.Key == x)
                    {
                        return item.Value;
                    }
                }
            }

            // A miss or any other typeRequest returns string.Empty rather than null.
            return string.Empty;
        }

        #region -- 2.10.3 Метод DecoderClassId20. Создание словарей по распознованию ответа

        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetod()
        {
            // Add throws ArgumentException on a repeated key, so each key may appear only once in
            // this method.
            this.dictayDecoderMetod = new Dictionary<string, dgDecoderMetod>();

            this.dictayDecoderMetod.Add(
                "20,00.00.13.00.00.255,01",
                this.analysis20_00_00_13_00_00_255_01);

            // Attributes 02 and 06 reuse the _01 parser, so each of the three is read as one
            // length-prefixed string after the "09" tag.
            this.dictayDecoderMetod.Add(
                "20,00.00.13.00.00.255,02",
                this.analysis20_00_00_13_00_00_255_01);

             this.dictayDecoderMetod.Add(
                "20,00.00.13.00.00.255,03",
                this.analysis20_00_00_13_00_00_255_03);

            this.dictayDecoderMetod.Add(
                "20,00.00.13.00.00.255,04",
                this.analysis20_00_00_13_00_00_255_04);

            this.dictayDecoderMetod.Add(
                "20,00.00.13.00.00.255,05",
                this.analysis20_00_00_13_00_00_255_05);

            this.dictayDecoderMetod.Add(
                "20,00.00.13.00.00.255,06",
                this.analysis20_00_00_13_00_00_255_01);

             // The passive tables 07, 08 and 09 reuse the active-table parsers 03, 04 and 05, so a
             // change to one of those parsers affects both the active and the passive variant.
             this.dictayDecoderMetod.Add(
                "20,00.00.13.00.00.255,07",
                this.analysis20_00_00_13_00_00_255_03);

            this.dictayDecoderMetod.Add(
                "20,00.00.13.00.00.255,08",
                this.analysis20_00_00_13_00_00_255_04);

            this.dictayDecoderMetod.Add(
                "20,00.00.13.00.00.255,09",
                this.analysis20_00_00_13_00_00_255_05);


             // Key 10 is the only key with a parser of its own; that parser returns a fixed
             // 12-byte value.
             this.dictayDecoderMetod.Add(
                "20,00.00.13.00.00.255,10",
                this.analysis20_00_00_13_00_00_255_10);

            return this.dictayDecoderMetod;
        }

        public override Dictionary<string, string> createdictayNameParameters()
        {
            this.dictayNameParameters = new Dictionary<string, string>();

            // The names map one-to-one onto the keys in createDictayDecoderMetod, so adding a key
            // means adding it in both builders.
            this.dictayNameParameters.Add("20,00.00.13.00.00.255,01", "Логическое имя объекта");
            this.dictayNameParameters.Add("20,00.00.13.00.00.255,02", "Имя активного календаря");
            this.dictayNameParameters.Add("20,00.00.13.00.00.255,03", "Таблица активных сезонных профилей");
            this.dictayNameParameters.Add("20,00.00.13.00.00.255,04", "Таблица активных недельных профилей");
            this.dictayNameParameters.Add("20,00.00.13.00.00.255,05", "Таблица активных суточных профилей");
            this.dictayNameParameters.Add("20,00.00.13.00.00.255,06", "Имя пассивного календаря");
            this.dictayNameParameters.Add("20,00.00.13.00.00.255,07", "Таблица пассивных сезонных профилей");
            this.dictayNameParameters.Add("20,00.00.13.00.00.255,08", "Таблица пассивных недельных профилей");
            this.dictayNameParameters.Add("20,00.00.13.00.00.255,09", "Таблица пассивных суточных профилей");
            this.dictayNameParameters.Add("20,00.00.13.00.00.255,10", "Дата активирования пассивного календаря");
           
            return this.dictayNameParameters;
        }

        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetodToMetod()
        {
            // Left empty, so metodDecoder with typeRequest 0 returns null for every key.
            this.dictayDecoderMetodToMetod = new Dictionary<string, dgDecoderMetod>();
     
            return this.dictayDecoderMetodToMetod;
        }

        public override Dictionary<string, string> createdictayNameParametersToMetod()
        {
            // Also left empty, so metodNameParametersToMetod with typeRequest 0 returns
            // string.Empty for every key.
            this.dictayNameParametersToMetod = new Dictionary<string, string>();
            
            return this.dictayNameParametersToMetod;
        }
        #endregion
        #region -- 2.10.4. Группа методов по разбору ответов прибора по запросу календаря. --

        /// <summary>
        /// Метод по разбору ответов прибора по запросу 20,00.00.13.00.00.255,01
        ///       Логическое имя объекта  
        /// </summary>
        /// <param name="answer">Ответ прибора</param>
        /// <returns>Разобранная строка ответа</returns>
        public string analysis20_00_00_13_00_00_255_01(string answer)
        {
            // Null or empty input returns empty text before any parsing starts.
            if (string.IsNullOrEmpty(answer))
            {
                return string.Empty;
            }

            answer = answer.Replace(" ", string.Empty);
            try
            {
                // The marker must occur after index 0. If it is missing or sits at the very start,
                // the method returns an error text, not empty text.
                if (answer.IndexOf("E6E700") <= 0)
                {
                    return "NOT FOUND  E6E700";
                }

                int pos = 0;
                // The title marker must also occur after index 0. Parsing resumes 8 characters
                // past the start of the marker, where the two-character type tag begins.
                pos = answer.IndexOf(BasicClass.titleNormalAnswer); // титульная часть ответа об успешности запроса
                if (pos <= 0)
                {
                    return "NOT FOUND title response";
                }

                answer = answer.Substring(pos + 8, answer.Length - (pos + 8));
                if (answer.Substring(0, 2) != "09")
                {
                    return "ERROR TYPE RESPONSE";                           // Некорректная команда
                }

                // The byte after the tag gives the string length in bytes, at two hex characters
                // per byte. The check requires 6 + 2*lenX characters, so a length of 06 needs at
                // least 18 characters remaining; the 12 characters from index 4 are then
                // converted.
                int lenX = (int)BasicClass.HexToInt(answer.Substring(2, 2));
                if ((int)(6 + 2 * lenX) > answer.Length)
                {
                    return "incorrect response length"; // неверная длина ответа
                }

                return BasicClass.convertOctetStringToCharString(answer.Substring(4, 2 * lenX));
            }
            catch
            {
                // Any exception from Substring or the hex parsing becomes empty text, unlike the
                // explicit error strings above.
                return string.Empty;
            }
        }

        /// <summary>
        /// Метод по разбору блочных ответов прибора
        /// </summary>
        /// <param name="answer">Ответ прибора</param>
        /// <returns>Разобранная строка ответа</returns>
        public string analysis15_00_00_40_00_00_255_02(string answer)
        {
            string strResult = string.Empty;

            // answer must not be null, because Replace runs before the try and would throw
            // NullReferenceException to the caller.
            answer = answer.Replace(" ", string.Empty);
            try
            {
                // If the marker is absent or at index 0, the method returns empty text.
                if (answer.IndexOf("E6E700") <= 0)
                {
                    return string.Empty;
                }

                int pos = -1;
                // Only the block marker is handled. If it is absent or at index 0, strResult stays
                // empty and is returned as is.
                pos = answer.IndexOf(BasicClass.signBlockAnswer); // часть ответа когда запрос на блок, 
                if (pos > 0)
                {
                    int sbj = Convert.ToInt32(answer.Substring(pos + 8, 2), 16);
                    // The block count is one hex byte at pos + 10, so it is at most 255, and a
                    // count of 0 gives empty text. With a count of 02, 18 characters are taken at
                    // pos + 12 and 18 more at pos + 30, giving "first$second".
                    int CountBlock = (int)BasicClass.HexToInt(answer.Substring(pos + 10, 2)); // Количество блоков данных в ответе

                    for (int i = 1; i <= CountBlock; i++)
                    {
                        if (i < CountBlock)
                        {
                            // Each block is taken as a fixed 18 hex characters, with blocks joined
                            // by "$". Block i starts at pos + 12 + 18*(i - 1), so the first slice
                            // begins right after the block count. The last block has no trailing
                            // "$".
                            strResult = strResult + answer.Substring(pos + 10 + 2 + ((i - 1) * 18), 18) + "$";
                        }
                        else
                        {
                            strResult += answer.Substring(pos + 10 + 2 + ((i - 1) * 18), 18);
                        }
                    }
                }

                return strResult;
            }
            catch
            {
                // If any block runs past the end of the text, Substring throws and the whole
                // result is discarded, including the blocks already joined.
                return string.Empty;
            }
        }

        /// <summary>
        /// Метод по разбору ответов прибора по запросу 20,00.00.13.00.00.255,03
        ///      Таблица активных сезонных профилей
        /// </summary>
        /// <param name="answer">Ответ прибора</param>
        /// <returns>Разобранная строка ответа</returns>
        public string analysis20_00_00_13_00_00_255_03(string answer)
        {
            if (string.IsNullOrEmpty(answer))
            {
                return string.Empty;
            }

            string result = string.Empty;

            answer = answer.Replace(" ", string.Empty);
            try
            {
                if (answer.IndexOf("E6E700") <= 0)
                {
                    return string.Empty;
                }

                int pos = -1;
                // Three markers choose the layout: pos is the block marker, pos1 the
                // single-element marker and pos2 the end-of-block marker. Each counts as found
                // only at an index above 0.
                pos = answer.IndexOf(BasicClass.signBlockAnswer); // часть ответа когда запрос на блок

                int pos1 = -1;
                pos1 = answer.IndexOf(BasicClass.signUanBlockAnswer); // часть ответа когда один элемент в блоке

                int pos2 = -1;
                pos2 = answer.IndexOf(BasicClass.signEndBlockAnswer);

                // Block layout applies only when the single-element marker is absent. The count
                // offset is taken from the block marker, or from the end-of-block marker when only
                // that one matched.
                if (pos > 0 || pos2 > 0)
                {
                    if (pos1 < 0)
                    {
                        if (pos <= 0)
                        {
                            pos = pos2;
                        }

                        // The element count is a 4-byte hex field (8 characters) at pos + 8, and
                        // the body starts right after it.
                        int countElements = (int)BasicClass.HexToInt(answer.Substring(pos + 8, 8));

                        var answerBase = string.Empty;
                        answerBase = answer.Substring((pos + 8) + 8, answer.Length - (pos + 8) - 8);

                        // With one element, the body carries a 2-byte size and two 1-byte fields,
                        // 8 characters in all. These are stepped over before decompositionString
                        // is applied with the pattern "020309".
                        if (countElements == 1)
                        {
                            int sizeX = (int)BasicClass.HexToInt(answerBase.Substring(0, 4));
                            answerBase = answerBase.Substring(4, answerBase.Length - 4);

                            int lenTypeElement = (int)BasicClass.HexToInt(answerBase.Substring(0, 2));
                            int lenStrElement = (int)BasicClass.HexToInt(answerBase.Substring(2, 2));
                            answerBase = answerBase.Substring(4, answerBase.Length - 4);

                            result = BasicClass.decompositionString(answerBase, "020309");
                            return result;
                        }
                        else if (countElements > 1)
                        {
                            int sizeX = (int)BasicClass.HexToInt(answerBase.Substring(0, 4));

                            answerBase = answerBase.Substring(4, answerBase.Length - 4);

                            result = BasicClass.decompositionString(answerBase, "020309");
                            return result;
                        }
                    }
                }
                
                // Short response
                if (pos1 > 0 && pos < 0)
                {
                    int resp1 = (int)BasicClass.HexToInt(answer.Substring((pos1 + 8), 2));
                    int lenTypeElement = (int)BasicClass.HexToInt(answer.Substring((pos1 + 8) + 2, 2));

                    result = BasicClass.decompositionString(answer.Substring(((pos1 + 8) + 2) + 2, answer.Length - (pos1 + 8) - 2 - 2), "020309");
                    return result;
                }

                // Reached with empty text when both the block and single-element markers are
                // found, or when the count is 0. In that case pos is already above 0, so the
                // short-form test also fails.
                return result;
            }
            catch
            {
                // A field that runs past the end of the text throws inside Substring and ends here
                // as empty text.
                return string.Empty;
            }
        }

        /// <summary>
        /// Метод по разбору ответов прибора по запросу 20,00.00.13.00.00.255,04
        /// Таблица активных недельных профилей
        /// </summary>
        /// <param name="answer">Ответ прибора</param>
        /// <returns>Разобранная строка ответа</returns>
        public string analysis20_00_00_13_00_00_255_04(string answer)
        {
            if (string.IsNullOrEmpty(answer))
            {
                return string.Empty;
            }

            string result = string.Empty;

            answer = answer.Replace(" ", string.Empty);
            try
            {
                if (answer.IndexOf("E6E700") <= 0)
                {
                    return string.Empty;
                }

                int pos = -1;
                // The same layout rules as analysis20_00_00_13_00_00_255_03 apply, but pos1 and
                // pos2 swap roles here: pos1 is the end-of-block marker and pos2 the
                // single-element marker. The pattern passed to decompositionString is "020809".
                pos = answer.IndexOf(BasicClass.signBlockAnswer); // часть ответа когда запрос на блок

                int pos1 = -1;
                pos1 = answer.IndexOf(BasicClass.signEndBlockAnswer);

                int pos2 = -1;
                pos2 = answer.IndexOf(BasicClass.signUanBlockAnswer);

                if (pos > 0 || pos1 > 0)
                {
                    if (pos2 < 0)
                    {
                        if (pos <= 0)
                        {
                            pos = pos1;
                        }

                        int countElements = (int)BasicClass.HexToInt(answer.Substring(pos + 8, 8));

                        var answerBase = string.Empty;
                        answerBase = answer.Substring((pos + 8) + 8, answer.Length - (pos + 8) - 8);

                        if (countElements == 1)
                        {
                            int sizeX = (int)BasicClass.HexToInt(answerBase.Substring(0, 4));
                            answerBase = answerBase.Substring(4, answerBase.Length - 4);

                            int lenTypeElement = (int)BasicClass.HexToInt(answerBase.Substring(0, 2));
                            int lenStrElement = (int)BasicClass.HexToInt(answerBase.Substring(2, 2));
                            answerBase = answerBase.Substring(4, answerBase.Length - 4);

                            result = BasicClass.decompositionString(answerBase, "020809");
                            return result;
                        }
                        else if (countElements > 1)
                        {
                            int sizeX = (int)BasicClass.HexToInt(answerBase.Substring(0, 4));

                            answerBase = answerBase.Substring(4, answerBase.Length - 4);

                            result = BasicClass.decompositionString(answerBase, "020809");
                            return result;
                        }
                    }
                }

                // Short response
                if (pos2 > 0 && pos < 0)
                {
                    int resp1 = (int)BasicClass.HexToInt(answer.Substring((pos2 + 8), 2));
                    int lenTypeElement = (int)BasicClass.HexToInt(answer.Substring((pos2 + 8) + 2, 2));
                    result = BasicClass.decompositionString(answer.Substring(((pos2 + 8) + 2) + 2, answer.Length - (pos2 + 8) - 2 - 2), "020809");
                    return result;
                }

                return result;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Метод по разбору ответов прибора по запросу 20,00.00.13.00.00.255,05
        /// Таблица активных суточных профилей
        /// </summary>
        /// <param name="answer">Ответ прибора</param>
        /// <returns>Разобранная строка ответа</returns>
        public string analysis20_00_00_13_00_00_255_05(string answer)
        {
            if (string.IsNullOrEmpty(answer))
            {
                return string.Empty;
            }

            string result = string.Empty;
            int answerRequestPos = 0;
            answer = answer.Replace(" ", string.Empty);
            try
            {
                // Unlike the 03 and 04 parsers, offsets here are measured from the E6E700
                // position, not from the markers; the markers only choose the path.
                answerRequestPos = answer.IndexOf("E6E700");
                if (answerRequestPos <= 0)
                {
                    return string.Empty;
                }

                int pos = -1;
                pos = answer.IndexOf(BasicClass.signBlockAnswer); // часть ответа когда запрос на блок

                int pos1 = -1;
                pos1 = answer.IndexOf(BasicClass.signEndBlockAnswer);

                int pos2 = -1;
                pos2 = answer.IndexOf(BasicClass.signUanBlockAnswer);

                string answerBase = string.Empty;
                if (pos > 0 || pos1 > 0)
                {
                    if (pos2 < 0)
                    {
                        // The body starts 14 characters after the start of E6E700 (6 for the
                        // marker, then 8 more) and runs to the end. For example, a marker at index
                        // 10 gives a body starting at index 24. The first 8 characters of the body
                        // are the element count.
                        answerBase = answer.Substring(((answerRequestPos + 6) + 8), answer.Length - (6 + (answerRequestPos + 8)));
                        int countElements = (int)BasicClass.HexToInt(answerBase.Substring(0, 8));
                        if (countElements == 1)
                        {
                            answerBase = answerBase.Substring(8, (int)answerBase.Length - 8);

                            int lenSize = (int)BasicClass.HexToInt(answerBase.Substring(0, 4));
                            answerBase = answerBase.Substring(4, (int)answerBase.Length - 4);

                            int lenTypeElement = (int)BasicClass.HexToInt(answerBase.Substring(0, 2));
                            int lenStrElement = (int)BasicClass.HexToInt(answerBase.Substring(2, 2));
                            // After the 8-character count, the 4-character size and the two 1-byte
                            // fields have been stepped over, the last 6 characters are dropped
                            // before decompositionStringMod runs with the pattern "020211". A body
                            // too short for this throws and ends as empty text.
                            answerBase = answerBase.Substring(4, (int)answerBase.Length - 4 - 6);

                            result = BasicClass.decompositionStringMod(answerBase, "020211");
                            return result;
                        }
                        else if (countElements > 1)
                        {
                            // The body and count are rebuilt in the same way. Then the count and
                            // size are skipped and the trailing 6 characters dropped, but the two
                            // 1-byte fields are not skipped.
                            answerBase = answer.Substring(((answerRequestPos + 6) + 8), answer.Length - (6 + (answerRequestPos + 8)));
                            countElements = (int)BasicClass.HexToInt(answerBase.Substring(0, 8));
                            answerBase = answerBase.Substring(8, answerBase.Length - 8);
                            answerBase = answerBase.Substring(4, answerBase.Length - 4 - 6);
                            result = BasicClass.decompositionStringMod(answerBase, "020211");
                            return result;
                        }
                    }
                }

                // Short response
                if (pos2 > 0 && (pos < 0 || pos1 < 0))
                {
                    answerBase = answer.Substring(((answerRequestPos + 6) + 8), answer.Length - (6 + (answerRequestPos + 8)));
                    int lenTypeElement = (int)BasicClass.HexToInt(answerBase.Substring(0, 2));
                    int lenStringElement = (int)BasicClass.HexToInt(answerBase.Substring(2, 2));
                    answerBase = answerBase.Substring(4, answerBase.Length - 4);
                    result = BasicClass.decompositionStringMod(answerBase, "020211");
                    return result;
                }

                return result;
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion
        /// <summary>
        /// Метод по разбору ответов прибора по запросу 20,00.00.13.00.00.255,10 Дата активация Пассивного календаря
        /// </summary>
        /// <param name="answer">Ответ прибора</param>
        /// <returns>Разобранная строка ответа</returns>
        public string analysis20_00_00_13_00_00_255_10(string answer)
        {
            string result = string.Empty;
            
            // answer must not be null, because Replace runs before the try and would throw
            // NullReferenceException to the caller.
            answer = answer.Replace(" ", string.Empty);
            try
            {
                // The marker checks and the 8-character skip match
                // analysis20_00_00_13_00_00_255_01, including the same error texts.
                if (answer.IndexOf("E6E700") <= 0)
                {
                    return "NOT FOUND  E6E700";
                }
                
                int pos = 0;
                pos = answer.IndexOf(BasicClass.titleNormalAnswer); // титульная часть ответа об успешности запроса
                if (pos <= 0)
                {
                    return "NOT FOUND title response";
                }
                                
                answer = answer.Substring(pos + 8, answer.Length - (pos + 8));
                // The value is read in the tag-length form that the _01 parser uses: "09", then
                // the length 0C, which is 12 bytes. So exactly 24 hex characters are returned
                // without decoding. Any other header gives empty text, and fewer than 24 remaining
                // characters throw into the catch.
                if (answer.Substring(0, 4) == "090C")
                {
                    result = answer.Substring(4, 24);
                }
                else
                {
                    result = string.Empty ;
                }
                return result;
            }
            catch
            {
                // Exceptions from Substring become empty text here, the same as when the header
                // does not match.
                return string.Empty;
            }
        }       
    }
}
