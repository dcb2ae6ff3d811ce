/*
 * Decodes meter responses for interface class 4 objects by mapping string keys of the form
 * class,logical-name,attribute (for example "04,01.00.01.06.00.255,02") to decoder delegates and
 * to Russian display names. createAllDictionary must run first: it fills the response-side handler
 * and name dictionaries and creates the request-side ones empty. The lookup methods iterate these
 * fields, so calling them before that throws NullReferenceException. A caller picks a dictionary
 * with typeRequest, gets a dgDecoderMetod and passes it the raw hex answer. Each analysis_04_xx
 * handler strips spaces, finds the E6E700 marker and BasicClass.titleNormalAnswer, checks the
 * status byte, then parses one attribute and returns it as text or as an error string.
 */
using System;
using System.Collections.Generic;
using DefinitionLibrary;

namespace DecoderLibrary
{
    public class DecoderClassId4 : abstraсtDecoderClass
    {
        /// <summary>
        /// Response-side display names, filled by createdictayNameParameters and read by
        /// metodNameParametersToMetod when typeRequest is 1.
        /// </summary>
        Dictionary<string, string> dictayNameParameters;// логическое имя значения, ключ - комбинация позиций 
        /// <summary>
        /// Response-side decoders, keyed the same way; in every one of the 100 keys, attribute
        /// 01..05 maps to analysis_04_01..05 whatever the logical name.
        /// </summary>
        Dictionary<string, dgDecoderMetod> dictayDecoderMetod;// методы разбора принятых значений, ключ - комбинация позиций .00*
        /// <summary>
        /// Request-side names; this class only ever creates it empty.
        /// </summary>
        public Dictionary<string, string> dictayNameParametersToMetod;// логическое имя значения, ключ - комбинация позиций с признаком last 
        /// <summary>
        /// Request-side decoders; this class only ever creates it empty.
        /// </summary>
        public Dictionary<string, dgDecoderMetod> dictayDecoderMetodToMetod; // методы разбора TO принятых значений, ключ - комбинация позиций.01*
        //-------
        public DecoderClassId4()
        {
            
        }
        //--------------------------------------
        public override void createAllDictionary()
        {
            // Each creator replaces its field with a new dictionary, so calling
            // createAllDictionary again discards earlier contents. The order of the four calls
            // does not matter because none of them reads another's field.
            createDictayDecoderMetod();
            createdictayNameParameters();
            createDictayDecoderMetodToMetod();
            createdictayNameParametersToMetod();
        }
        /// <summary>
        /// Returns the handler whose key equals x by scanning every entry with ordinal string
        /// comparison. typeRequest 1 searches the response handlers and 0 the request handlers. Any
        /// other typeRequest, or an unknown key, yields null, so callers must check for null before
        /// invoking the result.
        /// </summary>
        public override dgDecoderMetod metodDecoder(string x, int typeRequest)
        {//typeRequest=1 -> dictayDecoderMetod; typeRequest=0 -> dictayDecoderMetodToMetod
            if (typeRequest == 1)
            {
                foreach (KeyValuePair<string, dgDecoderMetod> entry in dictayDecoderMetod)
                {
                    // Keys carry the class prefix and the attribute suffix, so x must be the full
                    // string, such as "04,01.00.01.06.00.255,01"; a bare logical name never
                    // matches.
                    if (entry.Key == x) //x=1.0.0.0.0.0
                        return entry.Value;
                }
            }//typeRequest=1
            // Also reached when typeRequest is 1 but no key matched; this test is then false and
            // control falls through to the null return.
            if (typeRequest == 0)
            {
                foreach (KeyValuePair<string, dgDecoderMetod> entry in dictayDecoderMetodToMetod)
                {
                    if (entry.Key == x)
                        return entry.Value;
                }
            }//typeRequest=0
            return null;

        }
        //--------------------------------------
        public override string metodNameParametersToMetod(string x, int typeRequest)
        {//typeRequest=1 -> dictayNameParameters; typeRequest=0 -> dictayNameParametersToMetod
            // Same scan as metodDecoder but over the name dictionaries, and a missing key returns
            // string.Empty instead of null. For example, x "04,01.00.01.06.02.255,03" with
            // typeRequest 1 returns "Масштаб единиц измерения".
            if (typeRequest == 1)
            {
                foreach (KeyValuePair<string, string> entry in dictayNameParameters)
                {
                    if (entry.Key == x)
                        return entry.Value;
                }

            }//typeRequest=1
            if (typeRequest == 0)
            {
                foreach (KeyValuePair<string, string> entry in dictayNameParametersToMetod)
                {
                    if (entry.Key == x)
                        return entry.Value;
                }

            }//typeRequest=0
            return string.Empty;
        }
        #region Методы Инициализации словарей.
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetod()
        {//создание словаря обработчиков классов IntefacesClasses=4 для ответов
            // Builds 4 logical-name groups (third field 01..04) times 5 variants (fifth field
            // 00..04) times 5 attributes, giving 100 entries. Add throws ArgumentException on a
            // repeated key, so every key added here must be unique.
            dictayDecoderMetod = new Dictionary<string, dgDecoderMetod>();
            //--------------------------------

            //зона 0:
            //параметр 1: метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.01.06.00.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.01.06.00.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.01.06.00.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.01.06.00.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.01.06.00.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 2: метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.01.06.01.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.01.06.01.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.01.06.01.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.01.06.01.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.01.06.01.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 3 : метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.01.06.02.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.01.06.02.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.01.06.02.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.01.06.02.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.01.06.02.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 4 : метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.01.06.03.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.01.06.03.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.01.06.03.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.01.06.03.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.01.06.03.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 5 : метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.01.06.04.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.01.06.04.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.01.06.04.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.01.06.04.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.01.06.04.255,05", new dgDecoderMetod(analysis_04_05));
            //-----------------------------------------
            //зона 1:
            //параметр 1: метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.02.06.00.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.02.06.00.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.02.06.00.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.02.06.00.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.02.06.00.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 2: метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.02.06.01.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.02.06.01.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.02.06.01.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.02.06.01.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.02.06.01.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 3 : метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.02.06.02.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.02.06.02.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.02.06.02.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.02.06.02.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.02.06.02.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 4 : метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.02.06.03.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.02.06.03.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.02.06.03.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.02.06.03.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.02.06.03.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 5 : метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.02.06.04.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.02.06.04.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.02.06.04.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.02.06.04.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.02.06.04.255,05", new dgDecoderMetod(analysis_04_05));
            //-------------------------------------------
            //зона 2:
            //параметр 1: метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.03.06.00.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.03.06.00.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.03.06.00.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.03.06.00.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.03.06.00.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 2: метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.03.06.01.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.03.06.01.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.03.06.01.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.03.06.01.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.03.06.01.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 3 : метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.03.06.02.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.03.06.02.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.03.06.02.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.03.06.02.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.03.06.02.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 4 : метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.03.06.03.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.03.06.03.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.03.06.03.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.03.06.03.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.03.06.03.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 5 : метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.03.06.04.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.03.06.04.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.03.06.04.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.03.06.04.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.03.06.04.255,05", new dgDecoderMetod(analysis_04_05));
            //-------------------------------------------
            //зона 3:
            //параметр 1: метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.04.06.00.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.04.06.00.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.04.06.00.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.04.06.00.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.04.06.00.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 2: метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.04.06.01.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.04.06.01.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.04.06.01.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.04.06.01.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.04.06.01.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 3 : метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.04.06.02.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.04.06.02.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.04.06.02.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.04.06.02.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.04.06.02.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 4 : метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.04.06.03.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.04.06.03.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.04.06.03.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.04.06.03.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.04.06.03.255,05", new dgDecoderMetod(analysis_04_05));

            //параметр 5 : метод разбора ошибки
            dictayDecoderMetod.Add("04,01.00.04.06.04.255,01", new dgDecoderMetod(analysis_04_01));            // N4110081 NAME: ERRO METHOD K1 --Потребление активной энергии по тарифам	
            dictayDecoderMetod.Add("04,01.00.04.06.04.255,02", new dgDecoderMetod(analysis_04_02));
            dictayDecoderMetod.Add("04,01.00.04.06.04.255,03", new dgDecoderMetod(analysis_04_03));
            dictayDecoderMetod.Add("04,01.00.04.06.04.255,04", new dgDecoderMetod(analysis_04_04));
            dictayDecoderMetod.Add("04,01.00.04.06.04.255,05", new dgDecoderMetod(analysis_04_05));
            //------------------------------------------

            //----------------------------------------
            return dictayDecoderMetod;
        }
        //--------------------------------------
        //создание словаря наименований параметров классов IntefacesClasses=4 для ответов
        public override Dictionary<string, string> createdictayNameParameters()
        {
            // Names cover fewer keys than the handler table: groups 01.00.03 and 01.00.04 start at
            // variant 06.01. A name lookup for their 06.00 keys therefore returns string.Empty,
            // while metodDecoder still returns a handler for them.
            dictayNameParameters = new Dictionary<string, string>();

            dictayNameParameters.Add("04,01.00.01.06.00.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.01.06.00.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.01.06.00.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.01.06.00.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.01.06.00.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.01.06.01.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.01.06.01.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.01.06.01.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.01.06.01.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.01.06.01.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.01.06.02.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.01.06.02.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.01.06.02.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.01.06.02.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.01.06.02.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.01.06.03.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.01.06.03.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.01.06.03.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.01.06.03.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.01.06.03.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.01.06.04.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.01.06.04.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.01.06.04.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.01.06.04.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.01.06.04.255,05", "Время фиксации");


            // The only key here with class 23 (attribute 06); dictayDecoderMetod has no entry for
            // it, so metodDecoder returns null for this key.
            dictayNameParameters.Add("23,00.00.22.00.04.255,06", "Максимальная число байт во фрейме приема");
            //-----------------------

            //-------------
            //Значения в нулевой тарифной зоне, A+ 
            //-----------------------

            dictayNameParameters.Add("04,01.00.02.06.00.255,01", "Логическое имя");
            // Group 02 has names for all five variants, 06.00 through 06.04, matching the handler
            // table.
            dictayNameParameters.Add("04,01.00.02.06.00.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.02.06.00.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.02.06.00.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.02.06.00.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.02.06.01.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.02.06.01.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.02.06.01.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.02.06.01.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.02.06.01.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.02.06.02.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.02.06.02.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.02.06.02.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.02.06.02.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.02.06.02.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.02.06.03.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.02.06.03.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.02.06.03.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.02.06.03.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.02.06.03.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.02.06.04.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.02.06.04.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.02.06.04.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.02.06.04.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.02.06.04.255,05", "Время фиксации");
            //-----------------------

            //-------
            //Значения в первой  тарифной зоне, A+ 
            //-----------------------

            dictayNameParameters.Add("04,01.00.03.06.01.255,01", "Логическое имя");
            // Group 03 names begin at variant 06.01.
            dictayNameParameters.Add("04,01.00.03.06.01.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.03.06.01.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.03.06.01.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.03.06.01.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.03.06.02.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.03.06.02.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.03.06.02.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.03.06.02.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.03.06.02.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.03.06.03.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.03.06.03.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.03.06.03.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.03.06.03.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.03.06.03.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.03.06.04.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.03.06.04.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.03.06.04.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.03.06.04.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.03.06.04.255,05", "Время фиксации");
            //-----------------------
            //-----
            //Значения в  второй (третьей) тарифной зоне, A+ 
            //-----------------------

            dictayNameParameters.Add("04,01.00.04.06.01.255,01", "Логическое имя");
            // Group 04 names also begin at variant 06.01.
            dictayNameParameters.Add("04,01.00.04.06.01.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.04.06.01.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.04.06.01.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.04.06.01.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.04.06.02.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.04.06.02.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.04.06.02.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.04.06.02.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.04.06.02.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.04.06.03.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.04.06.03.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.04.06.03.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.04.06.03.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.04.06.03.255,05", "Время фиксации");


            dictayNameParameters.Add("04,01.00.04.06.04.255,01", "Логическое имя");
            dictayNameParameters.Add("04,01.00.04.06.04.255,02", "Значение");
            dictayNameParameters.Add("04,01.00.04.06.04.255,03", "Масштаб единиц измерения");
            dictayNameParameters.Add("04,01.00.04.06.04.255,04", "Статус");
            dictayNameParameters.Add("04,01.00.04.06.04.255,05", "Время фиксации");
            //-----------------------
            return dictayNameParameters;
        }
        //--------------------------------------
        //    *******метод запрос
        //создание словаря обработчиков классов IntefacesClasses=4 для запросов
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetodToMetod()
        {
            // Left empty, so metodDecoder with typeRequest 0 returns null for any key of this
            // class.
            dictayDecoderMetodToMetod = new Dictionary<string, dgDecoderMetod>();
            return dictayDecoderMetodToMetod;
        }
        //--------------------------------------
        //создание словаря наименований параметров классов IntefacesClasses=4 для запросов
        public override Dictionary<string, string> createdictayNameParametersToMetod()
        {
            // Left empty, so name lookups with typeRequest 0 return string.Empty for any key of
            // this class.
            dictayNameParametersToMetod = new Dictionary<string, string>();

            return dictayNameParametersToMetod;
        }
        #endregion
        #region Методы анализа принимаемых значений
        //--------------------------------------
        //Логическое имя
        //CLASS - 4                                                                    
        //V - значение
        //замешано и проверено
        public static string analysis_04_01(string answer)
        {
            // Decodes attribute 01, the logical name, as text. After the title it expects status
            // 00, tag 09 and a one-byte length n, then converts the next 2*n hex digits with
            // BasicClass.convertStringByteToASCII. Structural failures return descriptive text
            // instead of throwing.
            string rez = string.Empty;
            //запрос     98 00   [4] - 01.00.0.0.0.0  -- Class=4 ; OBIS=1.0.0.0.0.0; Param=2
            //  ответ                             v=1             n=9
            // 98 74 E6 E7 00 0F 01509FFFBF99BFD08444159BBD00000009045544303233343233
            answer = answer.Replace(" ", "");
            try
            {
                // IndexOf returns -1 when the marker is absent; the test <= 0 also rejects the
                // marker at position 0, so at least one character must come before it.
                if (answer.IndexOf("E6E700") <= 0) { return "NOT FOUND  E6E700"; }
                int poz_answer0 = 0;
                // The code below skips six hex digits from this position to reach the status byte,
                // so where titleNormalAnswer matches decides where parsing starts. As with the
                // marker, a match at index 0 is treated as not found.
                poz_answer0 = answer.IndexOf(BasicClass.titleNormalAnswer);//char 5 in string 0
                if (poz_answer0 > 0)//
                {
                    string ansvare = string.Empty;
                    // Keeps everything after those six digits; its first two digits are the status
                    // byte.
                    ansvare = answer.Substring(poz_answer0 + 6, answer.Length - poz_answer0 - 6);
                    string x = ansvare.Substring(0, 2);// состояние 
                    if (x == "00")// без ошибок
                    {
                        string y = ansvare.Substring(2, 2); //длина
                        if (y == "09")
                        {
                            // n is a byte count, so 2*n hex digits follow; for ansvare
                            // "000903414243", n is 3.
                            int n = (int)BasicClass.HexToInt(ansvare.Substring(4, 2));//десятичное число 
                            // Drops the status, tag and length digits (6 characters). The length
                            // argument is Length-6, so the result runs to the end of the string.
                            ansvare = ansvare.Substring(6, ansvare.Length - 2 - 2 - 2);//изъяли из ответа служебную информацию
                            // Cuts to exactly n bytes; in the example this leaves "414243". If
                            // fewer than 2*n digits remain, Substring throws and the catch reports
                            // it.
                            ansvare = ansvare.Substring(0, 2 * n);// сейчас это ASCII
                            return BasicClass.convertStringByteToASCII(ansvare);
                        }
                        //
                    }
                    else
                    {
                        return "Sign answer =" + ansvare.Substring(0, 2);
                        //0
                    }//
                }
                else { return "NOT FOUND titleNormalAnswer"; }// 
                //
            }
            catch (SystemException ex)
            {
                // SystemException covers the ArgumentOutOfRangeException thrown by Substring on a
                // short answer. The message, source and stack trace are returned as the decoded
                // value instead of being rethrown.
                return "ERROR DECODING : " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();

            }
            // Reached only when the status is 00 but the tag is not 09, so the result is an empty
            // string.
            return rez;
        }//занесен
        //--------------------------------------
        //*Значение - focus
        //Long unsigned 02                                                                     
        //V - значение
        //проверено и работает корректно с отрицательными числами,но вдруг задача обнулить значение
        public static string analysis_04_02(string answer)
        {

            // Decodes attribute 02, the value, as a 4-byte number after tag 06. Failures come back
            // as numeric strings: -77 no marker, -78 no title, -2 non-zero status, -1 wrong tag,
            // -3 any exception. For example, status 00 followed by 060000012C decodes "0000012C"
            // and returns "300".
            string rez = string.Empty;
            answer = answer.Replace(" ", "");

            try
            {
                if (answer.IndexOf("E6E700") <= 0) { return "-77"; }// нет  E6E700
                int poz_answer0 = 0;
                poz_answer0 = answer.IndexOf(BasicClass.titleNormalAnswer);//char 5 in string 0
                if (poz_answer0 > 0)//
                {
                    string ansvare = string.Empty;
                    // Reads the status byte in place before slicing; only 00 continues.
                    if (answer.Substring(poz_answer0 + 6, 2) == "00")
                    {
                        // Skips the title and status (8 digits), so the type tag comes first.
                        ansvare = answer.Substring(poz_answer0 + 8, answer.Length - poz_answer0 - 8);
                        if (ansvare.Substring(0, 2) == "06")
                        {
                            // Takes exactly 8 hex digits, the four bytes after the tag; shorter
                            // input throws and the catch returns "-3".
                            ansvare = ansvare.Substring(2, 8);
                            return ((int)BasicClass.HexToInt(ansvare)).ToString();
                        }
                        else { return "-1"; }
                    }
                    else { return "-2"; }
                    //---
                }
                else { return "-78"; }
            }
            //
            catch { return "-3"; }

        }//занесен
        //--------------------------------------
        //*Масштаб единиц измерения - focus
        //
        //Structure
        //{
        //scalar   :  integer;
        //Unit     :  enum
        //}
        //V - значение
        //
        public static string analysis_04_03(string answer)
        {
            // Decodes attribute 03, the scaler-unit structure, into "scalar$unit". It requires tag
            // 02 followed by count 02, then reads each element's value byte after its type byte.
            // For example, status 00 then 02020FFD161E: both 02 bytes are stripped, leaving
            // 0FFD161E; FD as sbyte is -3, 16 is read as a type byte and not used, and 1E goes to
            // the unit lookup, giving "-3$" followed by the unit text.
            string rez = string.Empty;
            answer = answer.Replace(" ", "");
            try
            {
                if (answer.IndexOf("E6E700") <= 0) { return "NOT FOUND E6E700"; }// нет  E6E700
                int poz_answer0 = 0;
                poz_answer0 = answer.IndexOf(BasicClass.titleNormalAnswer);//char 5 in string 0
                if (poz_answer0 > 0)
                {
                    string ansvare = string.Empty;
                    // Only status 00 proceeds; any other status returns an error text.
                    if (answer.Substring(poz_answer0 + 6, 2) == "00")   // отсутствие ошибок
                    {
                        ansvare = answer.Substring(poz_answer0 + 8, answer.Length - poz_answer0 - 8);
                        // The first byte after the status must be 02; otherwise a format message
                        // is returned with no further parsing.
                        if (ansvare.Substring(0, 2) == "02")
                        {
                            ansvare = ansvare.Substring(2, ansvare.Length - 2);
                            // The second 02 is the element count; only a two-element structure is
                            // accepted.
                            if (ansvare.Substring(0, 2) == "02")
                            {
                                // After this slice the layout is type, scalar, type, unit, one
                                // byte each. The scalar at offset 2 is cast to sbyte, so values
                                // 80..FF become negative. The second type byte is read but not
                                // used. The unit byte at offset 6 is turned into text by
                                // decoderClassidG3.typeValuesForPhysicalUnits.
                                ansvare = ansvare.Substring(2, ansvare.Length - 2);
                                // знак целого
                                sbyte skelar = (sbyte)BasicClass.str_To_Byte(ansvare.Substring(2, 2))[0];// 
                                // идентификатор unsigned
                                byte Unsigned = BasicClass.str_To_Byte(ansvare.Substring(4, 2))[0];//

                                //единица измерения
                                string unit = decoderClassidG3.typeValuesForPhysicalUnits(BasicClass.str_To_Byte(ansvare.Substring(6, 2))[0]);
                                //
                                return skelar.ToString() + "$" + unit;

                            }
                            else { return "Invalid FORMAT ANSWER analysis_04_03 NO STRUCT 02 02"; }//    Invalid format:NO STRUCT 02 01 формат не 0201 на выходе
                        }
                        else { return "Invalid FORMAT ANSWER analysis_04_03 NO STRUCT 02"; }//    Invalid format:NO STRUCT 02  формат не 02 на выходе
                    }//    
                    else { return "Invalid  ANSWER analysis_04_02"; }//    ошибки
                }
                else { return "NOT FOUND title response"; }
            }
            catch (SystemException ex)
            {
                // Any SystemException, including one from a too-short answer, is returned as text
                // with its message, source and stack trace.
                return "ERROR DECODING Value04_00_00_00_00_00_255_02: " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }


        }//занесен
        //--------------------------------------
        //*Статус - focus
        //
        //Unsigned                        07      
        //V - значение
        //
        public string analysis_04_04(string answer)
        {
            // Decodes attribute 04, the status, as a decimal byte. Unlike the other handlers this
            // is an instance method, so the delegate built for it in createDictayDecoderMetod is
            // bound to this object. For example, after status 00 the digits "1105..." give type
            // byte 11 and state 5, and "5" is returned.
            string rez = string.Empty;
            answer = answer.Replace(" ", "");
            try
            {
                if (answer.IndexOf("E6E700") <= 0) { return "NOT FOUND E6E700"; }// нет  E6E700
                int poz_answer0 = 0;
                poz_answer0 = answer.IndexOf(BasicClass.titleNormalAnswer);//char 5 in string 0
                if (poz_answer0 > 0)
                {
                    string ansvare = string.Empty;
                    // A non-zero status returns an error text. The type byte is not compared with
                    // any expected tag, so any tag is accepted.
                    if (answer.Substring(poz_answer0 + 6, 2) == "00")   // отсутствие ошибок
                    {
                        // Leaves the type byte first. That byte is read but not used; the state is
                        // the first byte of the next four digits. At least six digits must
                        // therefore follow the status, or Substring throws and the catch returns
                        // an error text.
                        ansvare = answer.Substring(poz_answer0 + 8, answer.Length - poz_answer0 - 8);
                        // идентификатор unsigned
                        byte Unsigned = BasicClass.str_To_Byte(ansvare.Substring(0, 2))[0];//
                        //состояние
                        byte state = BasicClass.str_To_Byte(ansvare.Substring(2, 4))[0];//
                        //
                        return state.ToString();


                    }//    
                    else { return "Invalid  ANSWER analysis_04_04"; }//    ошибки
                }
                else { return "NOT FOUND title response"; }
            }
            catch (SystemException ex)
            {
                // Any SystemException, including one from a short answer, is returned as text with
                // its message, source and stack trace.
                return "ERROR DECODING Value04_00_00_00_00_00_255_04: " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }

        }//занесен
        //--------------------------------------
        //*Время фиксации - focus
        //       
        //Octet-string                
        //V - значение
        //
        public static string analysis_04_05(string answer)
        {
            // Decodes attribute 05, the capture time, from a 12-byte octet string into a DateTime
            // shown in the default format. Only year, month, day, hour, minute and second are
            // used. Day of week and hundredths are sliced but dropped, and the remaining bytes of
            // the 12 are never read. Any exception returns string.Empty.
            string rez = string.Empty;
            answer = answer.Replace(" ", "");
            try
            {
                if (answer.IndexOf("E6E700") <= 0) { return "NOT FOUND  E6E700"; }// нет  E6E700
                int poz_answer0 = 0;
                poz_answer0 = answer.IndexOf(BasicClass.titleNormalAnswer);//char 5 in string 0
                if (poz_answer0 > 0)
                {
                    // The status is converted to a byte and compared with 0; a non-zero status
                    // skips to the ERROR RESPONSE return.
                    if (BasicClass.str_To_Byte(answer.Substring(poz_answer0 + 6, 2))[0] == 0) // без ошибки 
                    {
                        // Starts after the title and status and also drops the last 6 hex digits
                        // (3 bytes) of the answer. If the answer is too short for this, the
                        // negative length throws and the catch returns an empty string.
                        string ansvare = answer.Substring(poz_answer0 + 8, answer.Length - poz_answer0 - 8 - 6);
                        //OCTET - string проверям длину
                        if (ansvare.Substring(0, 2) == "09")
                        {
                            // 0C hex is 12, the byte length of the date-time octet string; any
                            // other length returns an error text.
                            if (ansvare.Substring(2, 2) == "0C") // длина 12 байт 
                            {
                                // Strips the tag and length so that offset 0 is the first date
                                // byte.
                                ansvare = ansvare.Substring(4, ansvare.Length - 4);// избавились от служебной информаци
                                // The year takes two bytes (four digits) and every other field one
                                // byte, so the offsets run 0, 4, 6, 8, 10, 12, 14, 16.
                                string sA = ansvare.Substring(0, 4);//year
                                string sB = ansvare.Substring(4, 2);//month
                                string sC = ansvare.Substring(6, 2);//day of mounth
                                string sD = ansvare.Substring(8, 2);//day of week
                                string sA1 = ansvare.Substring(10, 2);//hour
                                string sA2 = ansvare.Substring(12, 2);//minute
                                string sA3 = ansvare.Substring(14, 2);//second
                                string sA4 = ansvare.Substring(16, 2);//hundreds of second
                                //
                                int year = (int)BasicClass.HexToInt(sA);
                                // Each field is read as an unsigned hex number; month "0C" becomes
                                // 12.
                                int month = (int)BasicClass.HexToInt(sB);
                                int day = (int)BasicClass.HexToInt(sC);
                                // Day of week is converted, but the result is thrown away.
                                BasicClass.HexToInt(sD);
                                int hours = (int)BasicClass.HexToInt(sA1);
                                int minute = (int)BasicClass.HexToInt(sA2);
                                int sec = (int)BasicClass.HexToInt(sA3);
                                // The DateTime constructor throws ArgumentOutOfRangeException for
                                // fields out of range, such as month 0 or FF, so such a time
                                // returns string.Empty through the catch.
                                DateTime formaty = new DateTime(year, month, day, hours, minute, sec); ;
                                // ToString without a format uses the current culture, so the
                                // returned text depends on the machine's regional settings.
                                return formaty.ToString();

                            }// неверная длина
                            else { return " incorrect response length"; }
                        }// ответ не OCTET - string 
                        // Reached when the type tag is not 09.
                        return " INVALID FORMAT RESPONSE";
                    }// есть ошибка
                    // Reached when the status byte is not 0.
                    return "ERROR RESPONSE";
                }//нет стартовой позиции
                // Reached when the title is missing or found at index 0.
                return "NOT FOUND title response";

                //
            }
            catch
            {
                // Any exception, of any type, returns an empty string instead of error text.
                return string.Empty;
            }
        }//занесен

        #endregion
    }
}
