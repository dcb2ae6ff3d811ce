/*
 * Maps string keys of the form "11,<dotted code>,<two-digit index>" to decoder delegates and
 * display names, and decodes hex reply strings for those keys. createAllDictionary fills four
 * dictionaries. After that, metodDecoder and metodNameParametersToMetod use typeRequest to pick
 * the attribute or the method dictionary and scan it for an exact key match. Each decoder strips
 * spaces from the reply, locates the E6E700 marker and reads fixed character offsets after it. A
 * missing marker or any exception becomes an empty or error string instead of a thrown exception.
 * Only attribute keys are registered here; both method dictionaries stay empty.
 */
using System;
using DefinitionLibrary;
using System.Collections.Generic;
using System.Text.RegularExpressions;





namespace DecoderLibrary
{
    public class DecoderClassid11: abstraсtDecoderClass
    {
        /// <summary>
        /// Maps attribute keys to display names. It is filled by createdictayNameParameters and
        /// read by metodNameParametersToMetod for attribute requests.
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
        /// Maps method keys to decoders. This class leaves it empty, so every method lookup here
        /// returns null.
        /// </summary>
        public Dictionary<string, dgDecoderMetod> dictayDecoderMetodToMetod;
          

        /// <summary>
        /// Builds no dictionaries. createAllDictionary must be called before any lookup, because a
        /// foreach over a null field throws NullReferenceException.
        /// </summary>
        public DecoderClassid11() : base()
        {



        }


        /// <summary>
        /// создание и инициализация словарей
        /// </summary>
        public override void createAllDictionary()
        {

            // Each create call allocates a new dictionary, so calling this again discards the
            // earlier entries instead of failing on duplicate Add keys.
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

             

            // Only the attribute and method values of typeRequest are handled. Any other value
            // skips both branches and yields null.
            if (typeRequest == (int)AnalysisDataDLMS.enumTypeRequest.typeRequestAttribute)
            {
                
                // This is a linear scan with ordinal string equality, so the key must match
                // exactly, including leading zeros and separators, e.g.
                // "11,00.00.11.00.00.255,02".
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
            // Reached for unknown keys, for unknown typeRequest values and for every method
            // request in this class, because its method dictionary is empty.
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

            

            // Uses the same dictionary selection as metodDecoder, but a miss returns string.Empty
            // rather than null.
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

            // Both keys share the dotted code and differ only in the trailing index, which selects
            // the decoder below.
            dictayDecoderMetod.Add("11,00.00.11.00.00.255,01", new dgDecoderMetod(analysis11_00_00_11_00_00_255_01));
            dictayDecoderMetod.Add("11,00.00.11.00.00.255,02", new dgDecoderMetod(analysis11_00_00_11_00_00_255_02));
            

            return dictayDecoderMetod;

        }
        /// <summary>
        /// создагие словаря имен методов для выполнения метода объекта
        /// </summary>
        public override Dictionary<string, string> createdictayNameParameters()
        {

            dictayNameParameters = new Dictionary<string, string>();

            // Keys match the decoder dictionary one for one, so each decodable key also has a
            // display name.
            dictayNameParameters.Add("11,00.00.11.00.00.255,01", "Логическое имя оюъеккта");
            dictayNameParameters.Add("11,00.00.11.00.00.255,02", "Записи спец. дней");
            

            return dictayNameParameters;

        }

        /// <summary>
        /// создание словаря для выполнения метода объекта
        /// </summary>
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetodToMetod()
        {
            // Left empty, so method requests for this class find no decoder.
            dictayDecoderMetodToMetod = new Dictionary<string, dgDecoderMetod>();


            return dictayDecoderMetodToMetod;

        }

        /// <summary>
        /// создагие словаря имен методов для выполнения метода объекта
        /// </summary>
        public override Dictionary<string, string> createdictayNameParametersToMetod()
        {

            // Left empty, so method name lookups return string.Empty.
            dictayNameParametersToMetod = new Dictionary<string, string>();
            

            return dictayNameParametersToMetod;

        }


        #region Декодирование 11

        #region Attribute  11


        /// <summary>
        /// Записи спец. дней
        /// </summary>
        public string analysis11_00_00_11_00_00_255_02(string answer)
        {

            string resultIstr = string.Empty;


            Int32 ibeginning;
            // Spaces are removed first so that the character offsets below count only hex digits.
            answer = answer.Replace(" ", "");



            try
            {


                ibeginning = answer.IndexOf("E6E700");

                // IndexOf gives -1 when the marker is absent, and a marker at index 0 takes the
                // same branch. A reply therefore needs at least one character before E6E700 to be
                // decoded.
                if (ibeginning <= 0) { return string.Empty; }

                // The eight characters right after the six-character marker choose the layout:
                // BasicClass.signUanBlockAnswer leads to the split path, and the signatures tested
                // below lead to the counted path.
                if (BasicClass.signUanBlockAnswer == answer.Substring(ibeginning + 6, 8))
                {
                    // Everything after the marker and the eight-character signature, up to the
                    // FCS and closing flag, is the payload, e.g. marker at 10 gives a payload starting at 24.
                    String answerStr = answer.Substring(ibeginning + 6 + 8, answer.Length - ibeginning - 6 - 8 - 6);

                    // The two-character fields are hex.
                    Int32 year = Convert.ToInt32(answerStr.Substring(0, 2), 16);
                    Int32 month = Convert.ToInt32(answerStr.Substring(2, 2), 16);
                    // The six characters after the two hex fields serve as the record separator.
                    // Regex.Split treats them as a pattern, which matches hex digits literally.
                    String theBinaryValue = answerStr.Substring(4, 6);
                    var separateString = Regex.Split(answerStr.Substring(4, answerStr.Length - 4), theBinaryValue);
                    // Empty pieces, including the one before the first separator, are dropped, and
                    // each kept piece is prefixed with "$" plus the separator. For example,
                    // "0102AABBCC11AABBCC22" gives "$AABBCC11$AABBCC22".
                    foreach (String element in separateString)
                    {

                        if (!String.IsNullOrEmpty(element))
                        { resultIstr = resultIstr + "$" + theBinaryValue + element; }
                    }

                    return resultIstr;


                }

                // Either BasicClass.signBlockAnswer or the literal C402C101 after the marker
                // selects the counted layout.
                if ((BasicClass.signBlockAnswer == answer.Substring(ibeginning + 6, 8)) || ("C402C101" == answer.Substring(ibeginning + 6, 8)))
                {
                    // An eight-hex-digit count follows the signature and decides where the data
                    // starts.
                    Int32 countString = (Int32)BasicClass.HexToInt(answer.Substring(ibeginning + 6 + 8, 8));

                    // Data normally starts two characters after the count, but a count of 1 moves
                    // the start eight characters past it. With the marker at 10, the data starts
                    // at 34, or at 40 for a count of 1.
                    Int32 beginString = ibeginning + 6 + 8 + 8 + 2;

                    if (countString == 1) { beginString = ibeginning + 6 + 8 + 8 + 8; }
                    // The rest of the reply goes to BasicClass.decompositionString together with
                    // 020312, and its result is returned unchanged.
                    resultIstr = BasicClass.decompositionString(answer.Substring(beginString, answer.Length - beginString), "020312");

                    return resultIstr;


                }
                // Reached when neither the split signature nor the counted signatures follow the
                // marker.
                return string.Empty;

            }
            catch
            {
                // Any exception, such as Substring running past a short reply or non-hex text in
                // the year or month field, returns an empty string.
                return string.Empty;
            }


        }




        /// <summary>
        /// Логическое имя оюъеккта
        /// </summary>
        public string analysis11_00_00_11_00_00_255_01(string answer)
        {

            string resultIstr = string.Empty;


            int ibeginning = 0;
            answer = answer.Replace(" ", "");

            try
            {


                ibeginning = answer.IndexOf("E6E700");

                // Only the marker is checked; when it is present, the method returns string.Empty
                // without reading further.
                if (ibeginning <= 0) { return "NOT FOUND  E6E700"; }



                return string.Empty;

            }
            catch (SystemException ex)
            {
                // Unlike the 02 decoder, this one returns failures as text holding the exception
                // message, source and stack trace.
                return "ERROR DECODING : " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }


        }




        #endregion Attribute 11







        #endregion


    }
}
