/*
 * Decodes hex response strings for four parameters that share the prefix "70,00.00.96.03.10.255"
 * and looks up their decoders and display names by key. createAllDictionary fills the lookup
 * tables, and metodDecoder and metodNameParametersToMetod then search them by key. The decoders
 * remove spaces, check for the E6E700 marker and the BasicClass.titleNormalAnswer header, then
 * check a status byte. They return the payload or an error text, or an empty string if any step
 * throws.
 */
using System;
using System.Collections.Generic;
using DefinitionLibrary;

namespace DecoderLibrary
{
    public class DecoderClass70 : abstraсtDecoderClass
    {
        /// <summary>
        /// Display names keyed by the same strings as dictayDecoderMetod;
        /// metodNameParametersToMetod reads it for type 1 requests.
        /// </summary>
        Dictionary<string, string> dictayNameParameters;
        Dictionary<string, dgDecoderMetod> dictayDecoderMetod;

        /// <summary>
        /// Both public tables are created empty here, so type 0 lookups find nothing unless entries
        /// are added through these fields.
        /// </summary>
        public Dictionary<string, string> dictayNameParametersToMetod;
        public Dictionary<string, dgDecoderMetod> dictayDecoderMetodToMetod;

        public DecoderClass70()
        {
        }

        /// <summary>
        /// Must run before either lookup method, because they enumerate these dictionaries and a
        /// null dictionary makes foreach throw.
        /// </summary>
        public override void createAllDictionary()
        {
            createDictayDecoderMetod();
            createdictayNameParameters();
            createDictayDecoderMetodToMetod();
            createdictayNameParametersToMetod();
        }        

        public override Dictionary<string, string> createdictayNameParametersToMetod()
        {
            dictayNameParametersToMetod = new Dictionary<string, string>();
            return dictayNameParametersToMetod;
        }

        /// <summary>
        /// typeRequest 1 searches the decoder table and 0 searches the to-method table, comparing
        /// keys with ordinal string equality; any other typeRequest or a missing key gives null.
        /// </summary>
        public override dgDecoderMetod metodDecoder(string x, int typeRequest)
        {
            switch (typeRequest)
            {
                //to find convert metod
                case 1:
                    {
                        foreach (KeyValuePair<string, dgDecoderMetod> info in dictayDecoderMetod)
                        {
                            if (info.Key == x)
                            {
                                return info.Value;
                            }
                        }
                        break;
                    }
                //to find  calculating command metod
                case 0:
                    {
                        foreach (KeyValuePair<string, dgDecoderMetod> info in dictayDecoderMetodToMetod)
                        {
                            if (info.Key == x)
                            {
                                return info.Value;
                            }
                        }
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// Same dispatch as metodDecoder over the name tables, but a miss or an unknown typeRequest
        /// returns string.Empty instead of null.
        /// </summary>
        public override string metodNameParametersToMetod(string x, int typeRequest)
        {
            switch (typeRequest)
            {
                //to find convert metod
                case 1:
                    {
                        foreach (KeyValuePair<string, string> info in dictayNameParameters)
                        {
                            if (info.Key == x)
                            {
                                return info.Value;
                            }
                        }
                        break;
                    }
                //to find  calculating command metod
                case 0:
                    {
                        foreach (KeyValuePair<string, string> info in dictayNameParametersToMetod)
                        {
                            if (info.Key == x)
                            {
                                return info.Value;
                            }
                        }
                        break;
                    }
            }
            return string.Empty;

        }

        public override  Dictionary<string, dgDecoderMetod> createDictayDecoderMetodToMetod()
        {
            dictayDecoderMetodToMetod = new Dictionary<string, dgDecoderMetod>();
            return dictayDecoderMetodToMetod;
        }

        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetod()
        {
            dictayDecoderMetod = new Dictionary<string, dgDecoderMetod>();
            dictayDecoderMetod.Add("70,00.00.96.03.10.255,01", analysis70_00_00_93_10_00_255_01);
            // Keys 02, 03 and 04 all share the two-hex-digit decoder.
            dictayDecoderMetod.Add("70,00.00.96.03.10.255,02", analysis70_00_00_93_10_00_255_02);
            dictayDecoderMetod.Add("70,00.00.96.03.10.255,03", analysis70_00_00_93_10_00_255_02);
            dictayDecoderMetod.Add("70,00.00.96.03.10.255,04", analysis70_00_00_93_10_00_255_02);

            return dictayDecoderMetod;
        }

        public override Dictionary<string, string> createdictayNameParameters()
        {
            dictayNameParameters = new Dictionary<string, string>();

            dictayNameParameters.Add("70,00.00.96.03.10.255,01", "Логическое имя объекта");
            dictayNameParameters.Add("70,00.00.96.03.10.255,02", "Состояние выхода");
            dictayNameParameters.Add("70,00.00.96.03.10.255,03", "состояние элемента управления");
            dictayNameParameters.Add("70,00.00.96.03.10.255,04", "режим управления");
            return dictayNameParameters;
        }

        /// <summary>
        /// Returns the last 12 hex characters of a 16-character payload, or an error text.
        /// </summary>
        public string analysis70_00_00_93_10_00_255_01(string answer)
        {          
            // Spaces are removed first so every index below counts hex characters only.
            answer = answer.Replace(" ", "");

            try
            {                
                // A marker found at index 0 is also treated as not found.
                if (answer.IndexOf("E6E700") <= 0)
                {
                    return "NOT FOUND  E6E700";
                }

                int findIndexAnswer = 0;
                findIndexAnswer = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (findIndexAnswer <= 0)
                {
                    return "NOT FOUND TITLE RESPONSE";
                }

                // The two characters six past the header start are read as a status byte; a
                // nonzero value is appended to the error text.
                if(BasicClass.str_To_Byte(answer.Substring(findIndexAnswer + 6, 2))[0]!=0)
                {

                    return "ERROR RESPONSE"+ BasicClass.str_To_Byte(answer.Substring(findIndexAnswer + 6, 2))[0];
                }



                string output = string.Empty;
                // The payload starts right after the status byte and excludes the final 6
                // characters; with findIndexAnswer 10 in a 40-character answer it takes 16
                // characters starting at index 18.
                output = answer.Substring(findIndexAnswer + 6 + 2, answer.Length - findIndexAnswer - 6 - 2 - 6);
                if (output.Length != 16)
                {
                    return "ERROR DECODING  NOT FOUND ANSWER";
                }

                // The first 4 payload characters are dropped.
                output = output.Substring(4, output.Length - 4);
                return output;

            }
            catch
            {
                // Any exception, such as a Substring past the end of a short answer, yields an
                // empty string.
                return string.Empty;
            }
        }

      

        /// <summary>
        /// Same framing checks as the 01 decoder, but it expects a 4-character payload and returns
        /// only its last two hex characters as a decimal integer string.
        /// </summary>
        public string analysis70_00_00_93_10_00_255_02(string answer)
        {
            answer = answer.Replace(" ", "");

            try
            {
             
                if(answer.IndexOf("E6E700") <= 0 )
                {
                    return "NOT FOUND  E6E700";
                }

                int findIndexAnswer = 0;

                findIndexAnswer = answer.IndexOf(BasicClass.titleNormalAnswer);

                if(findIndexAnswer <=0)
                {
                    return "NOT FOUND TITLE RESPONSE";
                }
                if (BasicClass.str_To_Byte(answer.Substring(findIndexAnswer + 6, 2))[0] != 0)
                {

                    return "ERROR RESPONSE" + BasicClass.str_To_Byte(answer.Substring(findIndexAnswer + 6, 2))[0];
                }


                string output = string.Empty;
                output = answer.Substring(findIndexAnswer+6+2, answer.Length- findIndexAnswer-6-2-6);
                if (output.Length != 4)
                {
                    return "ERROR DECODING  NOT FOUND ANSWER";
                }
                BasicClass.HexToInt(output.Substring(0, 2));
                // For payload "0901" only "01" is passed to HexToInt; the int cast drops any
                // fractional part before ToString.
                output = ((int)BasicClass.HexToInt(output.Substring(2, 2))).ToString();
                return output;
            }
            catch
            {
                return string.Empty;
            }
        }


    }
}
