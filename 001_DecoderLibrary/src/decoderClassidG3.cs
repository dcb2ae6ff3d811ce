/*
 * Maps three-field parameter keys to readable Russian parameter names and turns hexadecimal meter
 * replies into text values. A caller first runs createAllDictionary to build the lookup tables,
 * then asks metodNameParametersToMetod for a key's display name and metodDecoder for the static
 * parser that fits the key. With the single request type, the third comma-separated field of the
 * key picks the parser: "02" gives the numeric value parser and "03" gives the scaler-and-unit
 * parser. Both parsers strip spaces, find a response header and check fixed byte positions
 * relative to it. They return the decoded text or a descriptive error string instead of throwing.
 * Unit names come from an XML file beside the executable, which is read again on every lookup.
 */
namespace DecoderLibrary
{
    #region using
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using DefinitionLibrary;
    #endregion

    /// <summary>
    /// Decoder for one family of parameters, in which every key added here begins with "03". The
    /// instance tables stay null until createAllDictionary fills them. The two parsing methods are
    /// static and use no instance state, so they can be handed out as delegates.
    /// </summary>
    public class decoderClassidG3:abstraсtDecoderClass
    {
        /// <summary>
        /// Maps each key to a display text and is filled by createdictayNameParameters. A key has
        /// the form "first,second,third", for example "03,01.00.11.07.00.255,03": the entry ending
        /// in ",03" holds the parameter name and its companion ending in ",02" holds the text
        /// "Value".
        /// </summary>
        private Dictionary<string, string> dictayNameParameters;
        /// <summary>
        /// Created empty by createDictayDecoderMetod; metodDecoder chooses its single-request
        /// parsers directly from the key text without consulting this table.
        /// </summary>
        private Dictionary<string, dgDecoderMetod> dictayDecoderMetod;
        /// <summary>
        /// Consulted by metodNameParametersToMetod for multiEmployment requests.
        /// createdictayNameParametersToMetod creates it empty, so those lookups return string.Empty
        /// unless other code has added entries to this public field.
        /// </summary>
        public Dictionary<string, string> dictayNameParametersToMetod;
        /// <summary>
        /// Scanned by metodDecoder for multiEmployment requests. It is created empty, so a
        /// multiEmployment request ends in the exception unless other code has added a matching
        /// key.
        /// </summary>
        public Dictionary<string, dgDecoderMetod> dictayDecoderMetodToMetod;



        /// <summary>
        /// Runs only the base constructor. None of the four tables exists yet, so a lookup made
        /// before createAllDictionary throws NullReferenceException when its foreach reaches a null
        /// dictionary.
        /// </summary>
        public decoderClassidG3():base()
        {
        }

        /// <summary>
        /// Each create call replaces its table with a new instance, so calling this a second time
        /// discards any entries that other code added to the public tables. The four calls do not
        /// depend on one another's results.
        /// </summary>
        public override void createAllDictionary()
        {
            createDictayDecoderMetod();
            createdictayNameParameters();
            createDictayDecoderMetodToMetod();
            createdictayNameParametersToMetod();
        }
        
        /// <summary>
        /// Returns a parser for a key without running it; the caller later passes the raw reply to
        /// the returned delegate.
        /// </summary>
        public override dgDecoderMetod metodDecoder(string x, int typeRequest)
        {
            if (typeRequest == (int)typeRequestDecoder.singleEmployment)
            {
                // Example: "03,01.00.11.07.00.255,02" splits into "03", "01.00.11.07.00.255" and
                // "02". Only the third part is inspected, so any first and second parts are
                // accepted.
                string[] strla = x.Split(new char[] { ',' });
                // A key with two or four parts, or a third part other than "02" or "03", falls
                // through to the exception below.
                if( strla.Length==3)
                {
                    // The static method group is converted to the dgDecoderMetod delegate, so the
                    // method must keep its string-in, string-out signature to stay assignable.
                    if (strla[2] == "02")
                        return analysisValue03_00_00_00_00_00_255_02;
                    if (strla[2] == "03")
                        return analysis03_00_00_00_00_00_255_03;
                }
            }
            if (typeRequest == (int)typeRequestDecoder.multiEmployment)
            {
                // Linear scan that needs an exact, case-sensitive match of the whole key, not only
                // its third part.
                foreach (KeyValuePair<string, dgDecoderMetod> valuePair in dictayDecoderMetodToMetod)
                {
                    if (valuePair.Key == x)
                    {
                        return valuePair.Value;
                    }
                }
            }
            // Also reached when typeRequest is neither enum value. The message is the key, a space
            // and the numeric type, so callers see which lookup failed.
            throw new Exception(x + " " + typeRequest.ToString());
        }
        
        /// <summary>
        /// Looks up a display text by exact key and returns string.Empty for an unknown key or an
        /// unknown request type. Example: "03,01.00.14.07.00.255,03" gives the mains-frequency name
        /// and "03,01.00.14.07.00.255,02" gives "Value".
        /// </summary>
        public override string metodNameParametersToMetod(string x, int typeRequest)
        {
            if (typeRequest == (int)typeRequestDecoder.singleEmployment)
            {
                // Walks every pair rather than indexing, so the cost grows with the number of
                // entries but gives the same result as a keyed lookup.
                foreach (KeyValuePair<string, string> valuePair in dictayNameParameters)
                {
                    if (valuePair.Key == x)
                    {
                        return valuePair.Value;
                    }
                }
            }
            if (typeRequest == (int)typeRequestDecoder.multiEmployment)
            {
                foreach (KeyValuePair<string, string> valuePair in dictayNameParametersToMetod)
                {
                    if (valuePair.Key == x)
                    {
                        return valuePair.Value;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Stores the new empty table in the field and returns that same object, so the caller and
        /// this instance share it.
        /// </summary>
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetod()
        {
            dictayDecoderMetod = new Dictionary<string, dgDecoderMetod>();
            return dictayDecoderMetod;
            
        }

        /// <summary>
        /// Gives the same result as the single-request branch of metodNameParametersToMetod. The
        /// key must match character for character: "03,01.00.11.07.00.255,3" finds nothing because
        /// the leading zero of "03" is missing.
        /// </summary>
        public string checking(string t)
        {
            string strg = "";
            foreach (KeyValuePair<string, string> valuePair in dictayNameParameters)
            {
                if (valuePair.Key == t)
                {
                    return valuePair.Value;
                }
            }
            return strg;
        }

        /// <summary>
        /// Rebuilds the name table from scratch. Most parameters add a ",03" name entry and a ",02"
        /// value entry under the same first and second fields.
        /// </summary>
        public override Dictionary<string, string> createdictayNameParameters()
        {
            #region createtdictionary
            dictayNameParameters = new Dictionary<string, string>();
            // Dictionary.Add throws ArgumentException on a repeated key. Because that is a
            // SystemException, the catch below absorbs it, so every entry after the repeat would
            // be missing while the partly filled table is still returned.
            try
            {

                // Some companion texts are "Value " with a trailing space (this pair and the next)
                // while the rest are "Value", so callers comparing that text exactly see two
                // spellings.
                dictayNameParameters.Add("03,01.00.11.07.00.255,03", "Ток фазы");
                dictayNameParameters.Add("03,01.00.11.07.00.255,02", "Value ");


                dictayNameParameters.Add("03,01.00.91.07.00.255,03", "Ток нейтрали");
                dictayNameParameters.Add("03,01.00.91.07.00.255,02", "Value ");


                dictayNameParameters.Add("03,01.00.12.07.00.255,03", "Напряжение фазы");
                dictayNameParameters.Add("03,01.00.12.07.00.255,02", "Value");


                // The two differential-current entries share the 91.07 groups of the
                // neutral-current key and differ only in the fifth dotted group, 131 or 132
                // instead of 00.
                dictayNameParameters.Add("03,01.00.91.07.131.255,03", "Дифференциальный ток");
                dictayNameParameters.Add("03,01.00.91.07.131.255,02", "Value");


                dictayNameParameters.Add("03,01.00.91.07.132.255,03", "Дифференциальный ток, % от фазного тока");
                dictayNameParameters.Add("03,01.00.91.07.132.255,02", "Value");



                // Per-phase entries for phases A, B and C differ only in the third dotted group:
                // 31/51/71 for current, 32/52/72 for voltage and 33/53/73 for power factor.
                dictayNameParameters.Add("03,01.00.31.07.00.255,03", "Ток фазы А");
                dictayNameParameters.Add("03,01.00.31.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.51.07.00.255,03", "Ток фазы В");
                dictayNameParameters.Add("03,01.00.51.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.71.07.00.255,03", "Ток фазы С");
                dictayNameParameters.Add("03,01.00.71.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.32.07.00.255,03", "Напряжение фазы А");
                dictayNameParameters.Add("03,01.00.32.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.52.07.00.255,03", "Напряжение фазы В");
                dictayNameParameters.Add("03,01.00.52.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.72.07.00.255,03", "Напряжение фазы С");
                dictayNameParameters.Add("03,01.00.72.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.33.07.00.255,03", "Коэффициент мощности фазы A");
                dictayNameParameters.Add("03,01.00.33.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.53.07.00.255,03", "Коэффициент мощности фазы B");
                dictayNameParameters.Add("03,01.00.53.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.73.07.00.255,03", "Коэффициент мощности фазы C");
                dictayNameParameters.Add("03,01.00.73.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.13.07.00.255,03", "Общий коэффициент мощности");
                dictayNameParameters.Add("03,01.00.13.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.14.07.00.255,03", "Частота сети");
                dictayNameParameters.Add("03,01.00.14.07.00.255,02", "Value");

                // Power entries follow the same pattern: 09/29/49/69 for apparent, 01/21/41/61 for
                // active and 03/23/43/63 for reactive power, with the first number of each set
                // being the total.
                dictayNameParameters.Add("03,01.00.09.07.00.255,03", "Полная мощность");
                dictayNameParameters.Add("03,01.00.09.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.29.07.00.255,03", "Полная мощность фазы А");
                dictayNameParameters.Add("03,01.00.29.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.49.07.00.255,03", "Полная мощность фазы В");
                dictayNameParameters.Add("03,01.00.49.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.69.07.00.255,03", "Полная мощность С");
                dictayNameParameters.Add("03,01.00.69.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.01.07.00.255,03", "Активная мощность");
                dictayNameParameters.Add("03,01.00.01.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.21.07.00.255,03", "Активная мощность фазы А");
                dictayNameParameters.Add("03,01.00.21.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.41.07.00.255,03", "Активная мощность фазы В");
                dictayNameParameters.Add("03,01.00.41.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.61.07.00.255,03", "Активная мощность С");
                dictayNameParameters.Add("03,01.00.61.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.03.07.00.255,03", "Реактивная мощность");
                dictayNameParameters.Add("03,01.00.03.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.23.07.00.255,03", "Реактивная мощность фазы А");
                dictayNameParameters.Add("03,01.00.23.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.43.07.00.255,03", "Реактивная мощность фазы В");
                dictayNameParameters.Add("03,01.00.43.07.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.63.07.00.255,03", "Реактивная мощность С");
                dictayNameParameters.Add("03,01.00.63.07.00.255,02", "Value");

                // Each energy quantity has a total whose fifth dotted group is 00, followed by
                // tariff entries 01 to 04. The quantity is set by the third group: 01 and 02 for
                // active and 03 and 04 for reactive energy.
                dictayNameParameters.Add("03,01.00.01.08.00.255,03", "Активная энергия, импорт");
                dictayNameParameters.Add("03,01.00.01.08.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.01.08.01.255,03", "Активная энергия, импорт Тариф 1");
                dictayNameParameters.Add("03,01.00.01.08.01.255,02", "Value");

                dictayNameParameters.Add("03,01.00.01.08.02.255,03", "Активная энергия, импорт Тариф 2");
                dictayNameParameters.Add("03,01.00.01.08.02.255,02", "Value");

                dictayNameParameters.Add("03,01.00.01.08.03.255,03", "Активная энергия, импорт Тариф 3");
                dictayNameParameters.Add("03,01.00.01.08.03.255,02", "Value");

                dictayNameParameters.Add("03,01.00.01.08.04.255,03", "Активная энергия, импорт Тариф 4");
                dictayNameParameters.Add("03,01.00.01.08.04.255,02", "Value");


                dictayNameParameters.Add("03,01.00.02.08.00.255,03", "Активная энергия, экспорт ");
                dictayNameParameters.Add("03,01.00.02.08.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.02.08.01.255,03", "Активная энергия, экспорт Тариф 1");
                dictayNameParameters.Add("03,01.00.02.08.01.255,02", "Value");

                dictayNameParameters.Add("03,01.00.02.08.02.255,03", "Активная энергия, экспорт Тариф 2");
                dictayNameParameters.Add("03,01.00.02.08.02.255,02", "Value");

                dictayNameParameters.Add("03,01.00.02.08.03.255,03", "Активная энергия, экспорт Тариф 3");
                dictayNameParameters.Add("03,01.00.02.08.03.255,02", "Value");

                dictayNameParameters.Add("03,01.00.02.08.04.255,03", "Активная энергия, экспорт Тариф 4");
                dictayNameParameters.Add("03,01.00.02.08.04.255,02", "Value");

                dictayNameParameters.Add("03,01.00.03.08.00.255,03", "Реактивная  энергия, импорт");
                dictayNameParameters.Add("03,01.00.03.08.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.03.08.01.255,03", "Реактивная  энергия, импорт Тариф 1");
                dictayNameParameters.Add("03,01.00.03.08.01.255,02", "Value");

                dictayNameParameters.Add("03,01.00.03.08.02.255,03", "Реактивная  энергия, импорт Тариф 2");
                dictayNameParameters.Add("03,01.00.03.08.02.255,02", "Value");

                dictayNameParameters.Add("03,01.00.03.08.03.255,03", "Реактивная  энергия, импорт Тариф 3");
                dictayNameParameters.Add("03,01.00.03.08.03.255,02", "Value");

                dictayNameParameters.Add("03,01.00.03.08.04.255,03", "Реактивная  энергия, импорт Тариф 4");
                dictayNameParameters.Add("03,01.00.03.08.04.255,02", "Value");


                dictayNameParameters.Add("03,01.00.04.08.00.255,03", "Реактивная энергия, экспорт ");
                dictayNameParameters.Add("03,01.00.04.08.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.04.08.01.255,03", "Реактивная энергия, экспорт Тариф 1");
                dictayNameParameters.Add("03,01.00.04.08.01.255,02", "Value");

                dictayNameParameters.Add("03,01.00.04.08.02.255,03", "Реактивная энергия, экспорт Тариф 2");
                dictayNameParameters.Add("03,01.00.04.08.02.255,02", "Value");

                dictayNameParameters.Add("03,01.00.04.08.03.255,03", "Реактивная энергия, экспорт Тариф 3");
                dictayNameParameters.Add("03,01.00.04.08.03.255,02", "Value");

                dictayNameParameters.Add("03,01.00.04.08.04.255,03", "Реактивная энергия, экспорт Тариф 4");
                dictayNameParameters.Add("03,01.00.04.08.04.255,02", "Value");


                // The four reactive sums QI to QIV use the same total-plus-four-tariff layout on
                // third groups 05 to 08. Their names end with a trailing space.
                dictayNameParameters.Add("03,01.00.05.08.00.255,03", "Сумма реактивной мощности QI ");
                dictayNameParameters.Add("03,01.00.05.08.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.05.08.01.255,03", "Сумма реактивной мощности QI Тариф1 ");
                dictayNameParameters.Add("03,01.00.05.08.01.255,02", "Value");

                dictayNameParameters.Add("03,01.00.05.08.02.255,03", "Сумма реактивной мощности QI Тариф2 ");
                dictayNameParameters.Add("03,01.00.05.08.02.255,02", "Value");

                dictayNameParameters.Add("03,01.00.05.08.03.255,03", "Сумма реактивной мощности QI Тариф3 ");
                dictayNameParameters.Add("03,01.00.05.08.03.255,02", "Value");

                dictayNameParameters.Add("03,01.00.05.08.04.255,03", "Сумма реактивной мощности QI Тариф4 ");
                dictayNameParameters.Add("03,01.00.05.08.04.255,02", "Value");



                dictayNameParameters.Add("03,01.00.06.08.00.255,03", "Сумма реактивной мощности QII ");
                dictayNameParameters.Add("03,01.00.06.08.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.06.08.01.255,03", "Сумма реактивной мощности QII Тариф1 ");
                dictayNameParameters.Add("03,01.00.06.08.01.255,02", "Value");

                dictayNameParameters.Add("03,01.00.06.08.02.255,03", "Сумма реактивной мощности QII Тариф2 ");
                dictayNameParameters.Add("03,01.00.06.08.02.255,02", "Value");

                dictayNameParameters.Add("03,01.00.06.08.03.255,03", "Сумма реактивной мощности QII Тариф3 ");
                dictayNameParameters.Add("03,01.00.06.08.03.255,02", "Value");

                dictayNameParameters.Add("03,01.00.06.08.04.255,03", "Сумма реактивной мощности QII Тариф4 ");
                dictayNameParameters.Add("03,01.00.06.08.04.255,02", "Value");


                dictayNameParameters.Add("03,01.00.07.08.00.255,03", "Сумма реактивной мощности QIII ");
                dictayNameParameters.Add("03,01.00.07.08.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.07.08.01.255,03", "Сумма реактивной мощности QIII Тариф1 ");
                dictayNameParameters.Add("03,01.00.07.08.01.255,02", "Value");

                dictayNameParameters.Add("03,01.00.07.08.02.255,03", "Сумма реактивной мощности QIII Тариф2 ");
                dictayNameParameters.Add("03,01.00.07.08.02.255,02", "Value");

                dictayNameParameters.Add("03,01.00.07.08.03.255,03", "Сумма реактивной мощности QIII Тариф3 ");
                dictayNameParameters.Add("03,01.00.07.08.03.255,02", "Value");

                dictayNameParameters.Add("03,01.00.07.08.04.255,03", "Сумма реактивной мощности QIII Тариф4 ");
                dictayNameParameters.Add("03,01.00.07.08.04.255,02", "Value");


                dictayNameParameters.Add("03,01.00.08.08.00.255,03", "Сумма реактивной мощности QIV ");
                dictayNameParameters.Add("03,01.00.08.08.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.08.08.01.255,03", "Сумма реактивной мощности QIV Тариф1 ");
                dictayNameParameters.Add("03,01.00.08.08.01.255,02", "Value");

                dictayNameParameters.Add("03,01.00.08.08.02.255,03", "Сумма реактивной мощности QIV Тариф2 ");
                dictayNameParameters.Add("03,01.00.08.08.02.255,02", "Value");

                dictayNameParameters.Add("03,01.00.08.08.03.255,03", "Сумма реактивной мощности QIV Тариф3 ");
                dictayNameParameters.Add("03,01.00.08.08.03.255,02", "Value");


                dictayNameParameters.Add("03,01.00.08.08.04.255,03", "Сумма реактивной мощности QIV Тариф4 ");
                dictayNameParameters.Add("03,01.00.08.08.04.255,02", "Value");

                // The three angle keys differ only in the fifth group (02, 01, 12) and are not
                // added in numeric order, which has no effect on lookups.
                dictayNameParameters.Add("03,01.00.81.07.02.255,03", "Угол между напряжениями Фазы 3 и Фазы 1 ");
                dictayNameParameters.Add("03,01.00.81.07.02.255,02", "Value");

                dictayNameParameters.Add("03,01.00.81.07.01.255,03", "Угол между напряжениями Фазы 2 и Фазы 1 ");
                dictayNameParameters.Add("03,01.00.81.07.01.255,02", "Value");

                dictayNameParameters.Add("03,01.00.81.07.12.255,03", "Угол между напряжениями Фазы 3 и Фазы 2 ");
                dictayNameParameters.Add("03,01.00.81.07.12.255,02", "Value");

                // The harmonic keys reuse the per-phase voltage groups 32/52/72 and differ from
                // the voltage keys only in the fifth group, which is 124 here instead of 00.
                dictayNameParameters.Add("03,01.00.32.07.124.255,03", "Общий коэффициент гармоник Фаза 1 ");
                dictayNameParameters.Add("03,01.00.32.07.124.255,02", "Value");

                dictayNameParameters.Add("03,01.00.52.07.124.255,03", "Общий коэффициент гармоник Фаза 2 ");
                dictayNameParameters.Add("03,01.00.52.07.124.255,02", "Value");

                dictayNameParameters.Add("03,01.00.72.07.124.255,03", "Общий коэффициент гармоник Фаза 3 ");
                dictayNameParameters.Add("03,01.00.72.07.124.255,02", "Value");


                // This is the only key whose second field begins with "00.00" rather than "01.00".
                dictayNameParameters.Add("03,00.00.96.09.00.255,03", "Окружающая температура");
                dictayNameParameters.Add("03,00.00.96.09.00.255,02", "Value");


                // The rated values share the groups 00.06 and differ only in the fifth group, 00
                // through 04.
                dictayNameParameters.Add("03,01.00.00.06.00.255,03", "Номинальное напряжение");
                dictayNameParameters.Add("03,01.00.00.06.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.00.06.01.255,03", "Номинальное (базовый)ток");
                dictayNameParameters.Add("03,01.00.00.06.01.255,02", "Value");

                dictayNameParameters.Add("03,01.00.00.06.02.255,03", "Номинальная частота");
                dictayNameParameters.Add("03,01.00.00.06.02.255,02", "Value");

                dictayNameParameters.Add("03,01.00.00.06.03.255,03", "Максимальный ток");
                dictayNameParameters.Add("03,01.00.00.06.03.255,02", "Value");

                dictayNameParameters.Add("03,01.00.00.06.04.255,03", "Контрактное напряжение");
                dictayNameParameters.Add("03,01.00.00.06.04.255,02", "Value");

                // This key has only a ",02" entry and no ",03" companion, so the name sits on the
                // ",02" key and a lookup of its ",03" form returns the empty string.
                dictayNameParameters.Add("03,01.00.12.07.04.255,02", "Глубина провала перенапряжения");


                // Both name entries are added before both value entries; the order of Add calls
                // does not affect lookups.
                dictayNameParameters.Add("03,01.00.00.03.03.255,03", "Постоянная счетчика для активной энергии");
                dictayNameParameters.Add("03,01.00.00.03.04.255,03", "Постоянная счетчика для реактивной энергии");

                dictayNameParameters.Add("03,01.00.00.03.03.255,02", "Value");
                dictayNameParameters.Add("03,01.00.00.03.04.255,02", "Value");


                // Line-voltage keys use the phase-voltage group 12.07 with fifth groups 01 to 03,
                // which keeps them apart from the 12.07.00 phase-voltage pair.
                dictayNameParameters.Add("03,01.00.12.07.01.255,03", "Линейное напряжение между фазами А и В");
                dictayNameParameters.Add("03,01.00.12.07.02.255,03", "Линейное напряжение между фазами В и С");
                dictayNameParameters.Add("03,01.00.12.07.03.255,03", "Линейное напряжение между фазами C и A");


                dictayNameParameters.Add("03,01.00.12.07.01.255,02", "Value");
                dictayNameParameters.Add("03,01.00.12.07.02.255,02", "Value");
                dictayNameParameters.Add("03,01.00.12.07.03.255,02", "Value");

                // Dip, overvoltage and interruption settings pair a threshold with an averaging
                // duration through the fourth group: 31 with 43, 35 with 44 and 39 with 45.
                dictayNameParameters.Add("03,01.00.12.31.00.255,03", "Порог фиксации провала фазного напряжения");
                dictayNameParameters.Add("03,01.00.12.31.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.12.43.00.255,03", "Длительность усреднения при фиксации провала фазного напряжения");
                dictayNameParameters.Add("03,01.00.12.43.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.12.35.00.255,03", "Порог фиксации перенапряжения фазного напряжения");
                dictayNameParameters.Add("03,01.00.12.35.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.12.44.00.255,03", "Длительность усреднения при фиксации перенапряжения фазного напряжения");
                dictayNameParameters.Add("03,01.00.12.44.00.255,02", "Value");


                dictayNameParameters.Add("03,01.00.12.39.00.255,03", "Порог фиксации прерывания фазного напряжения");
                dictayNameParameters.Add("03,01.00.12.39.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.12.45.00.255,03", "Длительность усреднения при фиксации прерывания фазного напряжения");
                dictayNameParameters.Add("03,01.00.12.45.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.12.31.00.00,03", "Порог фиксации отклонения фазного напряжения за границы МинНДЗ");
                dictayNameParameters.Add("03,01.00.12.31.00.00,02", "Value");



                dictayNameParameters.Add("03,01.00.12.43.00.00,03", "Длительность усреднения при фиксации отклонения фазного напряжения за границы МинНДЗ");
                dictayNameParameters.Add("03,01.00.12.43.00.00,02", "Value");

                dictayNameParameters.Add("03,01.00.12.31.00.01,03", "Порог фиксации отклонения фазного напряжения за границы МинПДЗ");
                dictayNameParameters.Add("03,01.00.12.31.00.01,02", "Value");

                dictayNameParameters.Add("03,01.00.12.43.00.01,03", "Длительность усреднения при фиксации отклонения фазного напряжения за границы  МинПДЗ");
                dictayNameParameters.Add("03,01.00.12.43.00.01,02", "Value");


                dictayNameParameters.Add("03,01.00.12.35.00.00,03", "Порог фиксации отклонения фазного напряжения за границы МаксНДЗ");
                dictayNameParameters.Add("03,01.00.12.35.00.00,02", "Value");

                dictayNameParameters.Add("03,01.00.12.44.00.00,03", "Длительность усреднения при фиксации отклонения фазного напряжения за границы МаксНДЗ");
                dictayNameParameters.Add("03,01.00.12.44.00.00,02", "Value");

                dictayNameParameters.Add("03,01.00.12.35.00.01,03", "Порог фиксации отклонения фазного напряжения за границы МаксПДЗ");
                dictayNameParameters.Add("03,01.00.12.35.00.01,02", "Value");

                dictayNameParameters.Add("03,01.00.12.44.00.01,03", "Длительность усреднения при фиксации отклонения фазного напряжения за границы МаксПДЗ");
                dictayNameParameters.Add("03,01.00.12.44.00.01,02", "Value");


                // Frequency settings apply the same 31/43 and 35/44 pairing to third group 14,
                // with 255 and 00 as the last group selecting the two limits.
                dictayNameParameters.Add("03,01.00.14.31.00.255,03", "Порог фиксации отклонения частоты сети за границы МинПДЗ");
                dictayNameParameters.Add("03,01.00.14.31.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.14.43.00.255,03", "Длительность усреднения при фиксации отклонения частоты сети за границы МинПДЗ");
                dictayNameParameters.Add("03,01.00.14.43.00.255,02", "Value");


                dictayNameParameters.Add("03,01.00.14.31.00.00,03", "Порог фиксации отклонения частоты сети за границы МинНДЗ");
                dictayNameParameters.Add("03,01.00.14.31.00.00,02", "Value");

                dictayNameParameters.Add("03,01.00.14.43.00.00,03", "Длительность усреднения при фиксации отклонения частоты сети за границы МинНДЗ");
                dictayNameParameters.Add("03,01.00.14.43.00.00,02", "Value");


                dictayNameParameters.Add("03,01.00.14.35.00.255,03", "Порог фиксации отклонения частоты сети за границы МаксПДЗ");
                dictayNameParameters.Add("03,01.00.14.35.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.14.44.00.255,03", "Длительность усреднения при фиксации отклонения частоты сети за границы МаксПДЗ");
                dictayNameParameters.Add("03,01.00.14.44.00.255,02", "Value");


                dictayNameParameters.Add("03,01.00.14.35.00.00,03", "Порог фиксации отклонения частоты сети за границы МаксНДЗ");
                dictayNameParameters.Add("03,01.00.14.35.00.00,02", "Value");

                dictayNameParameters.Add("03,01.00.14.44.00.00,03", "Длительность усреднения при фиксации отклонения частоты сети за границы МаксНДЗ");
                dictayNameParameters.Add("03,01.00.14.44.00.00,02", "Value");


                // The current-interruption pair uses the 39/45 scheme on third group 11.
                dictayNameParameters.Add("03,01.00.11.39.00.255,03", "Порог фиксации прерывания тока");
                dictayNameParameters.Add("03,01.00.11.39.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.11.45.00.255,03", "Длительность усреднения при фиксации прерывания тока");
                dictayNameParameters.Add("03,01.00.11.45.00.255,02", "Value");


                // There are two differential-current thresholds: this one with fifth group 00, and
                // a second at the end of the table with fifth group 131 and an almost identical
                // name. Both are kept because their keys differ.
                dictayNameParameters.Add("03,01.00.91.35.00.255,03", "Порог фиксации выхода дифференциального тока за границу МаксПДЗ");
                dictayNameParameters.Add("03,01.00.91.35.00.255,02", "Value");

                // The duration keys here use fifth groups 131 and 132, which pair them with the
                // thresholds at the end of the table and just below rather than with the 00
                // threshold above.
                dictayNameParameters.Add("03,01.00.91.44.131.255,03", "Длительность усреднения при выходе дифференциального тока за границу МаксПДЗ");
                dictayNameParameters.Add("03,01.00.91.44.131.255,02", "Value");


                dictayNameParameters.Add("03,01.00.91.35.132.255,03", "Порог фиксации выхода отношения дифференциального тока к номинальному за границу МаксПДЗ");
                dictayNameParameters.Add("03,01.00.91.35.132.255,02", "Value");

                dictayNameParameters.Add("03,01.00.91.44.132.255,03", "Длительность усреднения при выходе отношения дифференциального тока к номиналь ному за границу МаксПДЗ");
                dictayNameParameters.Add("03,01.00.91.44.132.255,02", "Value");


                // The reactive-power factor settings sit on third group 131 with the same 35/44
                // pairing.
                dictayNameParameters.Add("03,01.00.131.35.00.255,03", "Порог фиксации выхода к-та реактивной мощности за границу МаксПДЗ");
                dictayNameParameters.Add("03,01.00.131.35.00.255,02", "Value");

                dictayNameParameters.Add("03,01.00.131.44.00.255,03", "Длительность усреднения при выходе к - та реактивной мощности за границу МаксПДЗ");
                dictayNameParameters.Add("03,01.00.131.44.00.255,02", "Value");


                dictayNameParameters.Add("03,01.00.91.35.131.255,03", "порог фиксации выхода дифференциального тока за границу МаксПДЗ");
                dictayNameParameters.Add("03,01.00.91.35.131.255,02", "Value");



            }
            catch (SystemException fff)
            {
                string asffffff = fff.Message + fff.Source + fff.StackTrace.ToString();
            }
            #endregion
            // Returns the same object stored in the field, so later additions made through this
            // reference are visible to metodNameParametersToMetod and checking.
            return dictayNameParameters;
        }



        /// <summary>
        /// Replaces the multiEmployment decoder table with an empty one and returns that shared
        /// instance.
        /// </summary>
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetodToMetod()
        {
            dictayDecoderMetodToMetod = new Dictionary<string, dgDecoderMetod>();
            return dictayDecoderMetodToMetod;
            
        }



        /// <summary>
        /// Replaces the multiEmployment name table with an empty one and returns that shared
        /// instance.
        /// </summary>
        public override Dictionary<string, string> createdictayNameParametersToMetod()
        {
            dictayNameParametersToMetod = new Dictionary<string, string>();
            return dictayNameParametersToMetod;
        }


        #region Общие императивные декодеры

       
        /// <summary>
        /// decodinng Value 03_
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static string analysis03_00_00_00_00_00_255_03(string answer)
        {
            // Parses a scaler-and-unit reply into "scaler,unitText,scalerText", where the last two
            // parts come from the XML lookup. Offsets count hexadecimal characters, two per byte,
            // from the start of the header match a.
            string a345 = string.Empty;
            // With spaces removed, both "E6 E7 00" and "E6E700" are found, and the fixed offsets
            // below count only hex digits.
            answer = answer.Replace(" ", "");

            try
            {
                // The test uses <= 0, so a marker at the very start of the string is rejected in
                // the same way as a missing one (-1).
                if (answer.IndexOf("E6E700") <= 0)
                    return "03_00_00_00_00_00_255_03 NOT FOUND E6E700";
                int a = 0;
                // The header text is defined in BasicClass; the same <= 0 test applies, so a reply
                // that starts directly with the header is rejected.
                a = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (a <= 0)
                    return "03_00_00_00_00_00_255_03 NOT FOUND title response";
                // The byte at a+6 must be zero; any other value returns the error-response text
                // before the structure is examined.
                if (BasicClass.str_To_Byte(answer.Substring(a + 6, 2))[0] != (byte)0)
                    return "03_00_00_00_00_00_255_03   ERROR RESPONSE";
                // The checks run in order: "02" at a+8, "02" at a+10, then "0F" at a+12. The first
                // mismatch decides which error text comes back.
                if (answer.Substring(a + 8, 2) != "02")
                    return "03_00_00_00_00_00_255_03 INVALID FORMAT RESPONSE";
                if (answer.Substring(a + 10, 2) != "02")
                    return "03_00_00_00_00_00_255_03 INVALID FORMAT STRUCTURE";
                // This check only guards the start of the scaler byte. A reply that ends before
                // a+20 still throws ArgumentOutOfRangeException in Substring, which the catch
                // turns into error text.
                if (a + 14 > answer.Length)
                    return "03_00_00_00_00_00_255_03 incorrect response length";
                string dgfnhgd = string.Empty;
                if (answer.Substring(a + 12, 2) != "0F")
                    return "03_00_00_00_00_00_255_03 INVALID FORMAT SCALAR TYPE";
                // The sbyte cast makes the scaler signed: "FD" is 253 as a byte and becomes -3,
                // while "02" stays 2.
                sbyte bandfd = (sbyte)(BasicClass.str_To_Byte(answer.Substring(a + 14, 2))[0]);
                byte bassd = (BasicClass.str_To_Byte(answer.Substring(a + 16, 2))[0]);
                // The byte at a+18 is the unit code. For example "21" is 33 and is passed to the
                // XML lookup, while "FF" is 255 and gives an empty unit, so the result would end
                // as "-3,".
                string physicalUnitsString = typeValuesForPhysicalUnits((int)(BasicClass.str_To_Byte(answer.Substring(a + 18, 2))[0]));
                return bandfd.ToString() + "," + physicalUnitsString;
            }
            catch (SystemException ff)
            {
                // Catches exceptions raised here and inside typeValuesForPhysicalUnits, such as a
                // missing XML file or a non-numeric code, and returns them as text with message,
                // source and stack trace.
                return "ERROR DECODING 03_00_00_00_00_00_255_03: " + ff.Message + " " + ff.Source + " " + ff.StackTrace.ToString();
            }
        }
        
        /// <summary>
        /// "значения из файла типов размера
        /// </summary>
        /// <param name="enumUnit">типы размера</param>
        /// <returns></returns>
        public static string typeValuesForPhysicalUnits(int enumUnit)
        {
            // Code 255 returns the empty string before any file access.
            if (enumUnit == 255)
                return string.Empty;
            string strR654 = string.Empty;

            XmlDocument xDoc = new XmlDocument();
            // A null XmlResolver stops loading from fetching external DTDs or entities referenced
            // by the file.
            xDoc.XmlResolver = null;
            // The file is located beside the executable and loaded on every call; nothing is
            // cached between calls.
            string pathString1 = System.IO.Path.Combine(BasicClass.pathExecFile, "valuesForPhysicalUnits.xml");
            xDoc.Load(pathString1);
            string S_physicalUnits = string.Empty;
            string Scaler_unit = string.Empty;
            // Each child element of the root is one unit record. Its first child must hold the
            // integer code, its second the unit text and its third the scaler text.
            XmlNodeList elemList = xDoc.DocumentElement.SelectNodes("*");
            int r5844 = 0;
            foreach (XmlNode nodeElement in elemList)
            {
                XmlNode node1 = nodeElement.FirstChild;
                if (node1 != null)
                {
                    // Convert.ToInt32 throws FormatException on non-numeric text. The exception is
                    // not caught here, so it reaches the caller's catch.
                    if (Convert.ToInt32(node1.InnerText) == enumUnit)
                    {
                        // A record with fewer than three children leaves the missing parts empty.
                        // A record holding only a matching code returns ",".
                        node1 = node1.NextSibling;
                        if (node1 != null)
                            S_physicalUnits = node1.InnerText;
                        if (node1 != null)
                            node1 = node1.NextSibling;
                        if (node1 != null)
                            Scaler_unit = node1.InnerText;
                        // The first matching record wins, so a later record with the same code is
                        // never read.
                        return (S_physicalUnits) + "," + (Scaler_unit);
                        
                    }
                    r5844++;
                }
            }
            // When no record matches, a fixed placeholder pair is returned, so the result still
            // has two comma-separated fields like a match does.
            return "setManufacturer,setManufacturer";
        }
                
        /// <summary>
        /// decodinng Value
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static string analysisValue03_00_00_00_00_00_255_02(string answer)
        {
            // Reads a type tag at a+8 and four data bytes from a+10, then returns the number as
            // decimal text or an error string.
            string strAnswer;
            strAnswer = string.Empty;
            answer = answer.Replace(" ", "");

            try
            {
                // The preamble matches the scaler parser: markers at index 0 are rejected and a
                // nonzero status byte at a+6 is an error.
                if (answer.IndexOf("E6E700") <= 0)
                    return "NOT FOUND E6E700";
                int a = 0;
                a = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (a <= 0)
                    return "NOT FOUND title response";
                if (BasicClass.str_To_Byte(answer.Substring(a + 6, 2))[0] != (byte)0)
                    return "Value03_00_00_00_00_00_255_02:ERROR RESPONSE";
                // The tag byte is read before the length check, so a reply that ends right after
                // the status byte throws here and is caught below.
                byte ff4s4 = BasicClass.str_To_Byte(answer.Substring(a + 8, 2))[0];
                // This check only guards the tag. Substring below needs eight hex characters after
                // a+10, so even a one-byte value with fewer characters following it throws and
                // returns error text.
                if (a + 10 > answer.Length)
                    return "incorrect response length";
                strAnswer = string.Empty;
                // decoding value111
                int valuey111 = 0;
                // All four bytes are taken whatever the tag. The Count checks below accept the two
                // 32-bit tags only when exactly four bytes were produced.
                List<byte> lscoil = BasicClass.str_To_Byte(answer.Substring(a + 10, 8));
                /// 06 - u32 //https://ru.wikipedia.org/wiki/DLMS/COSEM
                /// 11 - u8
                /// 5 - s32
                /// 12 - u16
                if (ff4s4 == 16)
                {
                    // Tag 16: two bytes, e.g. 01 F4 gives 1*256 + 244 = 500; the short cast keeps
                    // the range -32768..32767, so FF FE gives -2.
                    valuey111 = lscoil[0] * 256 + lscoil[1];
                    return (short)valuey111+"";
                }
                // Tag 6 is unsigned 32-bit, big-endian. In the default unchecked context a first
                // byte of 0x80 or more overflows the int sum and wraps, and the uint cast restores
                // the value: FF FF FF FF gives -1, then 4294967295; 00 00 01 F4 gives 500.
                if ((lscoil.Count == 4) && (ff4s4 == 6))
                {
                    return (uint)(lscoil[0] * 16777216 + lscoil[1] * 65536 + lscoil[2] * 256 + lscoil[3])+"";
                }
                // Tag 5 keeps the same wrapped sum as a signed int, so FF FF FF FE gives -2 and 7F
                // FF FF FF gives 2147483647.
                if ((lscoil.Count == 4) && (ff4s4 == 5))
                {
                    return (int)(lscoil[0] * 16777216 + lscoil[1] * 65536 + lscoil[2] * 256 + lscoil[3])+"";
                }
                // Tag 18 (12 in hex) reads two bytes as unsigned without a short cast, so FF FE
                // gives 65534 here but -2 under tag 16.
                if ((ff4s4 == 18))
                {
                    valuey111 = lscoil[0] * 256 + lscoil[1];
                    return valuey111+"";
                }
                // Tag 17 (11 in hex) uses only the first byte, so C8 gives 200 and the other three
                // bytes are ignored.
                if ((ff4s4 == 17))
                {
                    valuey111 = lscoil[0];
                    return valuey111+"";
                }
                // Reached for any other tag, and for tags 5 and 6 when the byte count is not four.
                return "Value03_00_00_00_00_00_255_02 FORMAT ANSWER 7777";
            }
            catch (SystemException ff)
            {
                // Any SystemException from Substring, byte conversion or indexing ends here, and
                // its details are returned as text instead of being rethrown.
                return "ERROR DECODING Value03_00_00_00_00_00_255_02: " + ff.Message + " " + ff.Source + " " + ff.StackTrace.ToString();
            }
        }

        /// <summary>
        /// Returns string.Empty for any input without reading answer.
        /// </summary>
        public static string zag(string answer)
        {
            return string.Empty;
        }
        #endregion
    }
}
