/*
 * Maps keys of the form "15,<dotted code>,<two-digit index>" to decoder delegates and display
 * names, and decodes hex reply strings for the registered keys. createAllDictionary builds the
 * four dictionaries. metodDecoder and metodNameParametersToMetod then choose the attribute or the
 * method dictionary from typeRequest and scan it for an exact key. Several keys share one decoder:
 * index 01 of three dotted codes uses the single-value decoder, indexes 02 to 07 use the list
 * decoder, and one method key uses the method-reply decoder. Each decoder removes spaces, requires
 * the E6E700 marker and reads at fixed character offsets, turning failures into empty or error
 * strings.
 */
using System;
using DefinitionLibrary;
using System.Collections.Generic;





namespace DecoderLibrary
{
    public class DecoderClassid15: abstraсtDecoderClass
    {
        /// <summary>
        /// Maps attribute keys to display names. It is read by metodNameParametersToMetod when
        /// typeRequest is the attribute value.
        /// </summary>
        private Dictionary<string, string> dictayNameParameters;
        /// <summary>
        /// Maps attribute keys to decoder delegates. It stays null until createDictayDecoderMetod
        /// runs.
        /// </summary>
        private Dictionary<string, dgDecoderMetod> dictayDecoderMetod;
        /// <summary>
        /// Maps method keys to display names. Each createdictayNameParametersToMetod call replaces
        /// it with a new dictionary.
        /// </summary>
        public Dictionary<string, string> dictayNameParametersToMetod;
        /// <summary>
        /// Maps method keys to decoders. It holds a single entry once built.
        /// </summary>
        public Dictionary<string, dgDecoderMetod> dictayDecoderMetodToMetod;
          

        /// <summary>
        /// Builds no dictionaries. createAllDictionary must run before any lookup, or the foreach
        /// over a null field throws NullReferenceException.
        /// </summary>
        public DecoderClassid15() : base()
        {



        }


        /// <summary>
        /// создание и инициализация словарей
        /// </summary>
        public override void createAllDictionary()
        {

            // Every create call makes a fresh dictionary, so repeated calls rebuild the tables
            // instead of throwing on duplicate Add keys.
            createDictayDecoderMetod();
            createdictayNameParameters();
            createDictayDecoderMetodToMetod();
            createdictayNameParametersToMetod();
        }
        /// <summary>
        /// производит поиск делегата для метода x, тип запроса typeRequest: 1 -  запрос объекта 0 - выполнения метода
        /// </summary>
        public override dgDecoderMetod metodDecoder(string x, int typeRequest)
        {

             

            // A typeRequest that is neither the attribute nor the method value matches no branch
            // and ends in null.
            if (typeRequest == (int)AnalysisDataDLMS.enumTypeRequest.typeRequestAttribute)
            {
                
                // Keys are compared whole with ordinal string equality, so
                // "15,00.00.40.00.01.255,02" and "15,00.00.40.00.01.255,2" are different keys.
                foreach (KeyValuePair<string, dgDecoderMetod> kvp in dictayDecoderMetod)
                {
                   
                    if (kvp.Key == x)
                    {

                        return kvp.Value;
                        
                        
                    }

                }
            }

            if (typeRequest == (int)AnalysisDataDLMS.enumTypeRequest.typeRequestMetod)
            {
            
                foreach (KeyValuePair<string, dgDecoderMetod> kvp in dictayDecoderMetodToMetod)
                {


                    if (kvp.Key == x)
                    {
                        return kvp.Value;
                    }

                }
            }
            // Returned for an unregistered key, including keys that have a display name but no
            // decoder.
            return null;
        }
        /// <summary>
        /// return string имя объекта или метода
        /// </summary>
        /// <param name="x"></param>
        /// <param name="typeRequest"></param>
        /// <returns></returns>
        public override string metodNameParametersToMetod(string x, int typeRequest)
        {

            

            // Uses the same selection as metodDecoder; a miss gives string.Empty instead of null.
            if (typeRequest == (int)AnalysisDataDLMS.enumTypeRequest.typeRequestAttribute)
            {

                foreach (KeyValuePair<string, string> kvp in dictayNameParameters)
                {
                    if (kvp.Key == x)
                    {

                        return kvp.Value;

                    }

                }
            }

            if (typeRequest == (int)AnalysisDataDLMS.enumTypeRequest.typeRequestMetod)
            {
                foreach (KeyValuePair<string, string> kvp in dictayNameParametersToMetod)
                {
                    if (kvp.Key == x)
                    {
                        return kvp.Value;
                    }

                }
            }

            return string.Empty;
        }

        /// <summary>
        /// создание словаря для выполнения метода объекта
        /// </summary>
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetod()
        {
            dictayDecoderMetod = new Dictionary<string, dgDecoderMetod>();

            // Index 01 of the codes ending .00, .01 and .02 all go to the same decoder, so the
            // fifth group of the code does not change the decoding.
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,01", new dgDecoderMetod(analysis15_00_00_40_00_00_255_01));
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,01", new dgDecoderMetod(analysis15_00_00_40_00_00_255_01));
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,01", new dgDecoderMetod(analysis15_00_00_40_00_00_255_01));
            // Indexes 02 to 07 of the same three codes all use the list decoder, which makes 18
            // registrations.
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,02", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,02", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,02", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,03", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,03", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,03", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,04", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,04", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,04", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,05", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,05", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,05", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,06", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,06", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,06", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,07", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,07", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,07", new dgDecoderMetod(analysis15_00_00_40_00_00_255_02));
            

            return dictayDecoderMetod;

        }
        /// <summary>
        /// создагие словаря имен методов для выполнения метода объекта
        /// </summary>
        public override Dictionary<string, string> createdictayNameParameters()
        {

            dictayNameParameters = new Dictionary<string, string>();

            // Names cover indexes 01 to 09 for codes ending .00 to .03, which is more keys than
            // have decoders. Indexes 08 and 09 and every .03 key get a name here, but metodDecoder
            // returns null for them.
            dictayNameParameters.Add("15,00.00.40.00.00.255,01", "Логическое имя объекта");
            dictayNameParameters.Add("15,00.00.40.00.00.255,02", "Список объектов");
            dictayNameParameters.Add("15,00.00.40.00.00.255,03", "Идентификатор партнера");
            dictayNameParameters.Add("15,00.00.40.00.00.255,04", "Имя контекста приложения");
            dictayNameParameters.Add("15,00.00.40.00.00.255,05", "xDLMS_context_info");
            dictayNameParameters.Add("15,00.00.40.00.00.255,06", "Имя алгоритма подлинности");
            dictayNameParameters.Add("15,00.00.40.00.00.255,07", "Секрет (пароль)");
            dictayNameParameters.Add("15,00.00.40.00.00.255,08", "Статус соединения");
            dictayNameParameters.Add("15,00.00.40.00.00.255,09", "Ссылки на объект 'Настройки безопасности'");
            dictayNameParameters.Add("15,00.00.40.00.01.255,01", "Логическое имя объекта");
            dictayNameParameters.Add("15,00.00.40.00.01.255,02", "Список объектов");
            dictayNameParameters.Add("15,00.00.40.00.01.255,03", "Идентификатор партнера");
            dictayNameParameters.Add("15,00.00.40.00.01.255,04", "Имя контекста приложения");
            dictayNameParameters.Add("15,00.00.40.00.01.255,05", "xDLMS_context_info");
            dictayNameParameters.Add("15,00.00.40.00.01.255,06", "Имя алгоритма подлинности");
            dictayNameParameters.Add("15,00.00.40.00.01.255,07", "Секрет (пароль)");
            dictayNameParameters.Add("15,00.00.40.00.01.255,08", "Статус соединения");
            dictayNameParameters.Add("15,00.00.40.00.01.255,09", "Ссылки на объект 'Настройки безопасности'");
            dictayNameParameters.Add("15,00.00.40.00.02.255,01", "Логическое имя объекта");
            dictayNameParameters.Add("15,00.00.40.00.02.255,02", "Список объектов");
            dictayNameParameters.Add("15,00.00.40.00.02.255,03", "Идентификатор партнера");
            dictayNameParameters.Add("15,00.00.40.00.02.255,04", "Имя контекста приложения");
            dictayNameParameters.Add("15,00.00.40.00.02.255,05", "xDLMS_context_info");
            dictayNameParameters.Add("15,00.00.40.00.02.255,06", "Имя алгоритма подлинности");
            dictayNameParameters.Add("15,00.00.40.00.02.255,07", "Секрет (пароль)");
            dictayNameParameters.Add("15,00.00.40.00.02.255,08", "Статус соединения");
            dictayNameParameters.Add("15,00.00.40.00.02.255,09", "Ссылки на объект 'Настройки безопасности'");
            dictayNameParameters.Add("15,00.00.40.00.03.255,01", "Логическое имя объекта");
            dictayNameParameters.Add("15,00.00.40.00.03.255,02", "Список объектов");
            dictayNameParameters.Add("15,00.00.40.00.03.255,03", "Идентификатор партнера");
            dictayNameParameters.Add("15,00.00.40.00.03.255,04", "Имя контекста приложения");
            dictayNameParameters.Add("15,00.00.40.00.03.255,05", "xDLMS_context_info");
            dictayNameParameters.Add("15,00.00.40.00.03.255,06", "Имя алгоритма подлинности");
            dictayNameParameters.Add("15,00.00.40.00.03.255,07", "Секрет (пароль)");
            dictayNameParameters.Add("15,00.00.40.00.03.255,08", "Статус соединения");
            dictayNameParameters.Add("15,00.00.40.00.03.255,09", "Ссылки на объект 'Настройки безопасности'");


            return dictayNameParameters;

        }

        /// <summary>
        /// создание словаря для выполнения метода объекта
        /// </summary>
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetodToMetod()
        {
            dictayDecoderMetodToMetod = new Dictionary<string, dgDecoderMetod>();
            // Only method index 01 of the .00 code has a decoder. The other method keys named
            // below return null from metodDecoder.
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.00.255,01", new dgDecoderMetod(analysisAnswerMetod15_00_00_40_00_00_255_01));


            return dictayDecoderMetodToMetod;

        }

        /// <summary>
        /// создагие словаря имен методов для выполнения метода объекта
        /// </summary>
        public override Dictionary<string, string> createdictayNameParametersToMetod()
        {

            dictayNameParametersToMetod = new Dictionary<string, string>();

            // Method names cover indexes 01 to 04 for each of the codes .00 to .03.
            dictayNameParametersToMetod.Add("15,00.00.40.00.00.255,01", "Ответ на проверку подлинности");
            dictayNameParametersToMetod.Add("15,00.00.40.00.00.255,02", "Изменение пароля");
            dictayNameParametersToMetod.Add("15,00.00.40.00.00.255,03", "Добавление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.00.255,04", "Удаление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.01.255,01", "Ответ на проверку подлинности");
            dictayNameParametersToMetod.Add("15,00.00.40.00.01.255,02", "Изменение пароля");
            dictayNameParametersToMetod.Add("15,00.00.40.00.01.255,03", "Добавление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.01.255,04", "Удаление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.02.255,01", "Ответ на проверку подлинности");
            dictayNameParametersToMetod.Add("15,00.00.40.00.02.255,02", "Изменение пароля");
            dictayNameParametersToMetod.Add("15,00.00.40.00.02.255,03", "Добавление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.02.255,04", "Удаление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.03.255,01", "Ответ на проверку подлинности");
            dictayNameParametersToMetod.Add("15,00.00.40.00.03.255,02", "Изменение пароля");
            dictayNameParametersToMetod.Add("15,00.00.40.00.03.255,03", "Добавление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.03.255,04", "Удаление объекта");
            

            return dictayNameParametersToMetod;

        }


        #region Декодирование 15

        #region Attribute 15


        /// <summary>
        /// Логическое имя объекта
        /// </summary>
        public string analysis15_00_00_40_00_00_255_01(string answer)
        {

            string resultIstr = string.Empty;


            Int32 ibeginning;
            // Spaces are stripped so that offsets count hex characters only.
            answer = answer.Replace(" ", "");

            try
            {


                ibeginning = answer.IndexOf("E6E700");

                // A missing marker, or one at index 0, returns a message instead of an empty
                // string, so the caller can see why nothing was decoded.
                if (ibeginning <= 0) { return "NOT FOUND  E6E700"; }

                // The reply is searched again from its start for BasicClass.titleNormalAnswer, and
                // all offsets below are counted from where that title begins.
                ibeginning = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (ibeginning <= 0) { return "NOT FOUND title response"; }

                // The two hex digits at +6 hold a status byte; any nonzero value ends decoding
                // with "ERROR RESPONSE".
                byte errorResponse = BasicClass.str_To_Byte(answer.Substring(ibeginning + 6, 2))[0];

                if (errorResponse != 0) { return "ERROR RESPONSE"; }
                byte typeData = BasicClass.str_To_Byte(answer.Substring(ibeginning + 8, 2))[0];
                // The two hex digits at +10 give the value's length in bytes, and each byte takes
                // two hex characters.
                byte logicalNameObjectLength = BasicClass.str_To_Byte(answer.Substring(ibeginning + 10, 2))[0];
                // Guards the Substring below. With the title at 20 and a length of 6, the reply
                // needs at least 20 + 12 + 12 = 44 characters.
                if (ibeginning + 12 + logicalNameObjectLength * 2 > answer.Length) { return "incorrect response length"; }



                // Returns the value as raw hex characters, e.g. 12 characters for a length of 6.
                return answer.Substring(ibeginning + 12, (int)logicalNameObjectLength * 2).ToString();

            }
            catch (SystemException ex)
            {
                // Exceptions come back as text with the message, source and stack trace, not as an
                // empty string.
                return "ERROR DECODING TIMEZONE: " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }


        }









        /// <summary>
        /// Список объектов
        /// </summary>
        public string analysis15_00_00_40_00_00_255_02(string answer)
        {

            string resultIstr = string.Empty;


            Int32 iBeginning;
            // Spaces are stripped so that entry widths and offsets count hex characters only.
            answer = answer.Replace(" ", "");
            try
            {


                iBeginning = answer.IndexOf("E6E700");

                // Without the marker, or with it at index 0, the result is empty.
                if (iBeginning <= 0) { return string.Empty; }


                Int32 ii = -1;
                // The block signature is searched across the whole reply, not only after the
                // marker. If it is absent or sits at index 0, resultIstr stays empty.
                ii = answer.IndexOf(BasicClass.signBlockAnswer);

                if (ii > 0)
                {
                    Int32 cntItem = Convert.ToInt32(answer.Substring(ii + 8, 2), 16);
                    // The two hex characters at +10 give the number of fixed-width entries, each
                    // 18 characters long.
                    Int32 lineCnt = (Int32)(BasicClass.HexToInt(answer.Substring(ii + 10, 2)));
                    // Entries are read from i = 0, so the first entry starts at offset +12; a
                    // short reply throws and comes back empty.
                    for (Int32 i = 0; i < lineCnt; i++)
                    {
                        // Every entry except the last is followed by "$". For example, two entries
                        // at ii+12 and ii+30 give "entry1$entry2" with no trailing separator.
                        if (i < lineCnt - 1)
                        {
                            resultIstr = resultIstr + answer.Substring(ii + 10 + 2 + (i * 18), 18) + "$";

                        }
                        else
                        {
                            resultIstr = resultIstr + answer.Substring(ii + 10 + 2 + (i * 18), 18);

                        }
                    }
                }



                // An empty result also covers a reply whose block signature was not found.
                return resultIstr;

            }
            catch
            {
                // Any exception, including non-hex text passed to Convert.ToInt32, returns an
                // empty string.
                return string.Empty;
            }


        }













        /// <summary>
        /// Ответ на проверку подлинности
        /// </summary>
        public string analysisAnswerMetod15_00_00_40_00_00_255_01(string answer)
        {

            string resultIstr = string.Empty;
            Int32 iBegin = 0;
            // Spaces are removed before the marker and pattern searches.
            answer = answer.Replace(" ", "");


            try
            {


                iBegin = answer.IndexOf("E6E700");

                if (iBegin <= 0) { return string.Empty; }
                // Everything up to and including the marker is cut off, so later searches and
                // offsets count from the first character after E6E700.
                answer = answer.Substring(iBegin + 6, answer.Length - iBegin - 6);

                // The remaining text must contain BasicClass.signTitleNormalMetodWhithParameters
                // somewhere; otherwise the result is empty.
                if (answer.IndexOf(BasicClass.signTitleNormalMetodWhithParameters) < 0) { return string.Empty; }

                int i = -1;
                // The fixed pattern 01000910 is located and the 32 hex characters after it are
                // returned. For example, a match at 4 returns characters 12 through 43.
                i = answer.IndexOf("01000910");
                if (i < 0) { return string.Empty; }

                return answer.Substring(i + 8, 32);



            }
            catch
            {
                // A reply with fewer than 32 characters after the pattern makes Substring throw,
                // and the method returns an empty string.
                return string.Empty;
            }


        }







        #endregion Attribute 15







        #endregion

    }
}
