/*
 * Holds four lookup tables keyed by strings such as "15,00.00.40.00.02.255,03". Each key has three
 * comma-separated parts: "15", a dotted six-group code whose fifth group runs 00–03, and a
 * two-digit number. Two of the tables map keys to decoder delegates and the other two map the same
 * keys to Russian display names. metodDecoder and metodNameParametersToMetod choose between the
 * tables by typeRequest. The analysis* methods take a hex reply, strip its spaces, cut it after an
 * "E6E700" marker and parse the bytes that follow. The three static analysis15_* methods pull
 * repeated '$'-joined fields or fixed-width values out of such replies.
 */
using System;
using System.Collections.Generic;
using DefinitionLibrary;
using System.Text.RegularExpressions;


namespace DecoderLibrary
{
    /// <summary>
    /// класс для работы с кодом obis класса LO 15
    /// </summary>
	public class DecoderClassLO15: abstraсtDecoderClass
	{
		
		/// <summary>
		/// словарь словарь для построения запросов
		/// </summary>
		private Dictionary<string, string> dictayNameParameters;
		
		/// <summary>
		/// словарь декодирования
		/// </summary>
		private Dictionary<string, dgDecoderMetod> dictayDecoderMetod;
		
		/// <summary>
		/// словарь для построения запросов
		/// </summary>
		public Dictionary<string, string> dictayNameParametersToMetod;
		
		/// <summary>
		/// словарь декодирования
		/// </summary>
		public Dictionary<string, dgDecoderMetod> dictayDecoderMetodToMetod;



        /// <summary>
        /// Builds all four tables at once, so lookups work as soon as the object exists. The tables
        /// depend on nothing but this instance's methods, so the call order has no effect on the
        /// result.
        /// </summary>
        public DecoderClassLO15()
            : base()
        {
            createDictayDecoderMetod();
            createdictayNameParameters();

            // The two ToMetod tables cover numbers 01–06 only, while the first pair covers 01–09.
            createDictayDecoderMetodToMetod();
            createdictayNameParametersToMetod();
			
			
        }

        /// <summary>
        /// Replaces each table with a new instance holding the same fixed entries. References taken
        /// earlier from the public fields or the create* return values still point to the old
        /// instances.
        /// </summary>
        public override void createAllDictionary()
        {
            createDictayDecoderMetod();
            createdictayNameParameters();

            createDictayDecoderMetodToMetod();
            createdictayNameParametersToMetod();
        }

        
        /// <summary>
        /// функция возвращает метод декодирования для входящего параметра
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public override  dgDecoderMetod metodDecoder(string x, int typeRequest)
        {
            // typeRequest 1 searches the table built by createDictayDecoderMetod, which has 36
            // keys with numbers 01–09. Any value other than 0 or 1 matches neither branch and
            // falls through to null.
            if (typeRequest == 1)
            {
                // Linear scan with ordinal string equality, so the key must match exactly, with
                // its leading zeros, dots and commas. For example, ("15,00.00.40.00.02.255,03", 1)
                // returns analysisMetod15_40_00_03.
                foreach (KeyValuePair<string, dgDecoderMetod> pair in dictayDecoderMetod)
                {
                    if (pair.Key == x)
                    {
                        return pair.Value;
                    }
                }
            }

            // typeRequest 0 searches the ToMetod table. Its keys stop at number 06, so
            // ("15,00.00.40.00.00.255,07", 0) finds nothing and returns null.
            if (typeRequest == 0)
            {
                foreach (KeyValuePair<string, dgDecoderMetod> pair1 in dictayDecoderMetodToMetod)
                {
                    if (pair1.Key == x)
                    {
                        return pair1.Value;
                    }
                }
            }

            // Callers must check for null before invoking the delegate, because an unknown key or
            // an unknown typeRequest both end here.
            return null;


        }

        /// <summary>
        /// Same two-way lookup as metodDecoder, but it returns a display name from the name tables.
        /// </summary>
        public override  string metodNameParametersToMetod(string x, int typeRequest)
        {
            if (typeRequest == 1)
            {
                foreach (KeyValuePair<string, string> pair in dictayNameParameters)
                {
                    if (pair.Key == x)
                    {
                        return pair.Value;
                    }
                }
            }

            if (typeRequest == 0)
            {
                foreach (KeyValuePair<string, string> pair1 in dictayNameParametersToMetod)
                {
                    if (pair1.Key == x)
                    {
                        return pair1.Value;
                    }
                }
            }

            // A miss returns string.Empty rather than null, so an empty result means the key or
            // typeRequest was not found.
            return string.Empty;
        }

        /// <summary>
        /// выборка всех методов декодирования из словаря
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetod()
        {

            // Creates a new table on every call. It gets 36 entries: the four fifth-group values
            // 00–03 times the numbers 01–09. All four groups share one decoder per number, so
            // "...00.255,05" and "...03.255,05" both decode with analysisMetod15_40_00_05.
            // Dictionary.Add throws on a repeated key, so any key added here must be unique.
            dictayDecoderMetod = new Dictionary<string, dgDecoderMetod>();

            //15,00.00.40.00.00.255,01
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,01", analysisMetod15_40_00_01);
            //15,00.00.40.00.00.255,02
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,02", analysisMetod15_40_00_02);
            //15,00.00.40.00.00.255,03
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,03", analysisMetod15_40_00_03);
            //15,00.00.40.00.00.255,04
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,04", analysisMetod15_40_00_04);
            //15,00.00.40.00.00.255,05
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,05", analysisMetod15_40_00_05);
            //15,00.00.40.00.00.255,06
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,06", analysisMetod15_40_00_06);
            //15,00.00.40.00.00.255,07
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,07", analysisMetod15_40_00_07);
            //15,00.00.40.00.00.255,08
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,08", analysisMetod15_40_00_08);
            //15,00.00.40.00.00.255,09
            dictayDecoderMetod.Add("15,00.00.40.00.00.255,09", analysisMetod15_40_00_09);

            //15,00.00.40.00.01.255,01
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,01", analysisMetod15_40_00_01);
            //15,00.00.40.00.01.255,02
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,02", analysisMetod15_40_00_02);
            //15,00.00.40.00.01.255,03
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,03", analysisMetod15_40_00_03);
            //15,00.00.40.00.01.255,04
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,04", analysisMetod15_40_00_04);
            //15,00.00.40.00.01.255,05
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,05", analysisMetod15_40_00_05);
            //15,00.00.40.00.01.255,06
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,06", analysisMetod15_40_00_06);
            //15,00.00.40.00.01.255,07
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,07", analysisMetod15_40_00_07);
            //15,00.00.40.00.01.255,08
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,08", analysisMetod15_40_00_08);
            //15,00.00.40.00.01.255,09
            dictayDecoderMetod.Add("15,00.00.40.00.01.255,09", analysisMetod15_40_00_09);


            //15,00.00.40.00.02.255,01
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,01", analysisMetod15_40_00_01);
            //15,00.00.40.00.02.255,02
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,02", analysisMetod15_40_00_02);
            //15,00.00.40.00.02.255,03
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,03", analysisMetod15_40_00_03);
            //15,00.00.40.00.02.255,04
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,04", analysisMetod15_40_00_04);
            //15,00.00.40.00.02.255,05
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,05", analysisMetod15_40_00_05);
            //15,00.00.40.00.02.255,06
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,06", analysisMetod15_40_00_06);
            //15,00.00.40.00.02.255,07
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,07", analysisMetod15_40_00_07);
            //15,00.00.40.00.02.255,08
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,08", analysisMetod15_40_00_08);
            //15,00.00.40.00.02.255,09
            dictayDecoderMetod.Add("15,00.00.40.00.02.255,09", analysisMetod15_40_00_09);

            //15,00.00.40.00.03.255,01
            dictayDecoderMetod.Add("15,00.00.40.00.03.255,01", analysisMetod15_40_00_01);
            //15,00.00.40.00.03.255,02
            dictayDecoderMetod.Add("15,00.00.40.00.03.255,02", analysisMetod15_40_00_02);
            //15,00.00.40.00.03.255,03
            dictayDecoderMetod.Add("15,00.00.40.00.03.255,03", analysisMetod15_40_00_03);
            //15,00.00.40.00.03.255,04
            dictayDecoderMetod.Add("15,00.00.40.00.03.255,04", analysisMetod15_40_00_04);
            //15,00.00.40.00.03.255,05
            dictayDecoderMetod.Add("15,00.00.40.00.03.255,05", analysisMetod15_40_00_05);
            //15,00.00.40.00.03.255,06
            dictayDecoderMetod.Add("15,00.00.40.00.03.255,06", analysisMetod15_40_00_06);
            //15,00.00.40.00.03.255,07
            dictayDecoderMetod.Add("15,00.00.40.00.03.255,07", analysisMetod15_40_00_07);
            //15,00.00.40.00.03.255,08
            dictayDecoderMetod.Add("15,00.00.40.00.03.255,08", analysisMetod15_40_00_08);
            //15,00.00.40.00.03.255,09
            dictayDecoderMetod.Add("15,00.00.40.00.03.255,09", analysisMetod15_40_00_09);
			

            // Returns the table it just stored in the private field, so the caller and this
            // instance share the same dictionary object.
            return dictayDecoderMetod;

        }

        /// <summary>
        /// выборка всех имен параметров построения запроса
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, string> createdictayNameParameters()
        {
            // Mirrors the keys of createDictayDecoderMetod one for one. Every key that has a
            // decoder also has a display name here.
            dictayNameParameters = new Dictionary<string, string>();

            // The text for each number is the same in all four groups, so the name depends only on
            // the last key part.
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

            // Returns the instance now held in dictayNameParameters, so metodNameParametersToMetod
            // and the caller see the same object.
            return dictayNameParameters;
        }


        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetodToMetod()
        {

            // Creates a new table with 24 entries, the numbers 01–06 for each of the four groups.
            // Each number maps to the actionMetod15_04_* delegate with the same suffix.
            dictayDecoderMetodToMetod = new Dictionary<string, dgDecoderMetod>();

            //15,00.00.40.00.00.255,01
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.00.255,01", actionMetod15_04_01);
            //15,00.00.40.00.00.255,02
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.00.255,02", actionMetod15_04_02);
            //15,00.00.40.00.00.255,03
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.00.255,03", actionMetod15_04_03);
            //15,00.00.40.00.00.255,04
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.00.255,04", actionMetod15_04_04);
            //15,00.00.40.00.00.255,05
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.00.255,05", actionMetod15_04_05);
            //15,00.00.40.00.00.255,06
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.00.255,06", actionMetod15_04_06);

            //15,00.00.40.00.01.255,01
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.01.255,01", actionMetod15_04_01);
            //15,00.00.40.00.01.255,02
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.01.255,02", actionMetod15_04_02);
            //15,00.00.40.00.01.255,03
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.01.255,03", actionMetod15_04_03);
            //15,00.00.40.00.01.255,04
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.01.255,04", actionMetod15_04_04);
            //15,00.00.40.00.01.255,05
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.01.255,05", actionMetod15_04_05);
            //15,00.00.40.00.01.255,06
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.01.255,06", actionMetod15_04_06);


            //15,00.00.40.00.02.255,01
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.02.255,01", actionMetod15_04_01);
            //15,00.00.40.00.02.255,02
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.02.255,02", actionMetod15_04_02);
            //15,00.00.40.00.02.255,03
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.02.255,03", actionMetod15_04_03);
            //15,00.00.40.00.02.255,04
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.02.255,04", actionMetod15_04_04);
            //15,00.00.40.00.02.255,05
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.02.255,05", actionMetod15_04_05);
            //15,00.00.40.00.02.255,06
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.02.255,06", actionMetod15_04_06);

            //15,00.00.40.00.03.255,01
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.03.255,01", actionMetod15_04_01);
            //15,00.00.40.00.03.255,02
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.03.255,02", actionMetod15_04_02);
            //15,00.00.40.00.03.255,03
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.03.255,03", actionMetod15_04_03);
            //15,00.00.40.00.03.255,04
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.03.255,04", actionMetod15_04_04);
            //15,00.00.40.00.03.255,05
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.03.255,05", actionMetod15_04_05);
            //15,00.00.40.00.03.255,06
            dictayDecoderMetodToMetod.Add("15,00.00.40.00.03.255,06", actionMetod15_04_06);
			

            // The table is stored in the public field as well as returned, so outside code may
            // read it or replace it.
            return dictayDecoderMetodToMetod;

        }



        public override Dictionary<string, string> createdictayNameParametersToMetod()
        {
            // Holds the same 24 keys as createDictayDecoderMetodToMetod, so each delegate key also
            // has a name.
            dictayNameParametersToMetod = new Dictionary<string, string>();

            // Key number 01 of each group maps to the first method name, and so on up to 06.
            dictayNameParametersToMetod.Add("15,00.00.40.00.00.255,01", "Ответ на проверку подлинности");
            dictayNameParametersToMetod.Add("15,00.00.40.00.00.255,02", "Изменение пароля");
            dictayNameParametersToMetod.Add("15,00.00.40.00.00.255,03", "Добавление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.00.255,04", "Удаление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.00.255,05", "Добавление пользователя");
            dictayNameParametersToMetod.Add("15,00.00.40.00.00.255,06", "Удаление пользователя");

            dictayNameParametersToMetod.Add("15,00.00.40.00.01.255,01", "Ответ на проверку подлинности");
            dictayNameParametersToMetod.Add("15,00.00.40.00.01.255,02", "Изменение пароля");
            dictayNameParametersToMetod.Add("15,00.00.40.00.01.255,03", "Добавление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.01.255,04", "Удаление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.01.255,05", "Добавление пользователя");
            dictayNameParametersToMetod.Add("15,00.00.40.00.01.255,06", "Удаление пользователя");

            dictayNameParametersToMetod.Add("15,00.00.40.00.02.255,01", "Ответ на проверку подлинности");
            dictayNameParametersToMetod.Add("15,00.00.40.00.02.255,02", "Изменение пароля");
            dictayNameParametersToMetod.Add("15,00.00.40.00.02.255,03", "Добавление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.02.255,04", "Удаление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.02.255,05", "Добавление пользователя");
            dictayNameParametersToMetod.Add("15,00.00.40.00.02.255,06", "Удаление пользователя");

            dictayNameParametersToMetod.Add("15,00.00.40.00.03.255,01", "Ответ на проверку подлинности");
            dictayNameParametersToMetod.Add("15,00.00.40.00.03.255,02", "Изменение пароля");
            dictayNameParametersToMetod.Add("15,00.00.40.00.03.255,03", "Добавление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.03.255,04", "Удаление объекта");
            dictayNameParametersToMetod.Add("15,00.00.40.00.03.255,05", "Добавление пользователя");
            dictayNameParametersToMetod.Add("15,00.00.40.00.03.255,06", "Удаление пользователя");

            // Returns the instance now held in the public dictayNameParametersToMetod field.
            return dictayNameParametersToMetod;
        }

        /// <summary>
        /// разбор 15.1.00.40.00.00.255.01
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static string analysisMetod15_40_00_01(string answer)
        {
            // The only static attribute decoder here. Failures come back as Russian message
            // strings in the same return value as a decoded result, while any exception becomes
            // string.Empty.
            string sValue = string.Empty;
            int i = 0;

            // Removes spaces so that byte pairs written with or without separators give the same
            // offsets.
            answer = answer.Replace(" ", "");

            try
            {
                // Everything before the first "E6E700" is ignored, and a missing marker ends the
                // parse with a message.
                i = answer.IndexOf("E6E700");
                if (i < 0)
                {
                    return "нет признака ответа  E6E700";
                }

                // Keeps only the text after the 6-character marker.
                answer = answer.Substring(i + 6, answer.Length - i - 6);

                int j = 0;
                // The search pattern is titleNormalAnswer followed by "00". A reply whose two
                // characters after the title are not "00" fails to match here and yields the "no
                // normal answer" message.
                j = answer.IndexOf(BasicClass.titleNormalAnswer + "00");
                if (j < 0)
                {
                    return "нет признака нормального ответа";
                }

                // Skips 8 characters, which is the pattern's length when titleNormalAnswer is 6
                // characters long. That is the same length the j + 6 skips in
                // analysisMetod15_40_00_06 to _09 assume.
                answer = answer.Substring(j + 8, answer.Length - j - 8);


                // The payload must begin with the type byte "09", which the message calls a string
                // marker. A payload shorter than 2 characters throws and returns string.Empty.
                if (answer.Substring(0, 2) != "09")
                {
                    return "нет признака строки";
                }

                // Only a length byte of exactly "06" is accepted, which means six bytes or 12 hex
                // characters follow.
                if (answer.Substring(2, 2) != "06")
                {
                    return "неверная длина ответа ";
                }

                // Takes exactly those 12 characters and ignores any trailing bytes. For example, a
                // payload "09060000280000FF" passes "0000280000FF" to convertStrToLogicalName.
                sValue = BasicClass.convertStrToLogicalName(answer.Substring(4, 12));

                return sValue;

            }
            catch
            {
                return string.Empty;
            }
        }


        /// <summary>
        ///  разбор 15.2.00.40.00.00.255.02
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public string analysisMetod15_40_00_02(string answer)
        {
            return string.Empty;
        }

        /// <summary>
        /// разбор 15.3.00.40.00.00.255.03
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public string analysisMetod15_40_00_03(string answer)
        {
            // Shares its first steps with analysisMetod15_40_00_01 but expects a structure instead
            // of a 6-byte string.
            string sValue = string.Empty;
            int i = 0;

            answer = answer.Replace(" ", "");

            try
            {
                i = answer.IndexOf("E6E700");
                if (i < 0)
                {
                    return "нет признака ответа  E6E700";
                }

                answer = answer.Substring(i + 6, answer.Length - i - 6);

                int j = 0;
                j = answer.IndexOf(BasicClass.titleNormalAnswer + "00");
                if (j < 0)
                {
                    return "нет признака нормального ответа";
                }

                answer = answer.Substring(j + 8, answer.Length - j - 8);

                // The first byte after the skipped pattern must be "02", which the message calls a
                // structure marker. The length byte that usually follows is not checked.
                if (answer.Substring(0, 2) != "02")
                {
                    return "нет признака структуры";
                }

                // Returns the raw hex between the leading "02" and the last 6 characters. For
                // example, "02AABB112233" gives "AABB". A payload of exactly 8 characters gives an
                // empty value, and one shorter than 8 makes the length negative, which throws and
                // returns string.Empty.
                sValue = answer.Substring(2, answer.Length - 2 - 6);

                return sValue;

            }
            catch
            {
                // Any parsing exception, such as a Substring past the end, is reported as
                // string.Empty, not as a message.
                return string.Empty;
            }
            
        }

        /// <summary>
        /// разбор 15.4.00.40.00.00.255.04
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public string analysisMetod15_40_00_04(string answer)
        {
            string sValue = string.Empty;
            int i = 0;

            answer = answer.Replace(" ", "");

            try
            {
                i = answer.IndexOf("E6E700");
                if (i < 0)
                {
                    return "нет признака ответа  E6E700";
                }

                answer = answer.Substring(i + 6, answer.Length - i - 6);

                int j = 0;
                j = answer.IndexOf(BasicClass.titleNormalAnswer + "00");
                if (j < 0)
                {
                    return "нет признака нормального ответа";
                }

                answer = answer.Substring(j + 8, answer.Length - j - 8);

                // Same steps and results as analysisMetod15_40_00_03: the payload must start with
                // "02", and the method returns everything between that byte and the last 6
                // characters.
                if (answer.Substring(0, 2) != "02")
                {
                    return "нет признака структуры";
                }

                sValue = answer.Substring(2, answer.Length - 2 - 6);

                return sValue;

            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// разбор 15.5.00.40.00.00.255.05
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public string analysisMetod15_40_00_05(string answer)
        {
            string sValue = string.Empty;
            int i = 0;

            answer = answer.Replace(" ", "");

            try
            {
                i = answer.IndexOf("E6E700");
                if (i < 0)
                {
                    return "нет признака ответа  E6E700";
                }

                answer = answer.Substring(i + 6, answer.Length - i - 6);

                int j = 0;
                j = answer.IndexOf(BasicClass.titleNormalAnswer + "00");
                if (j < 0)
                {
                    return "нет признака нормального ответа";
                }

                answer = answer.Substring(j + 8, answer.Length - j - 8);

                // Same structure check and trimming as analysisMetod15_40_00_03 and _04.
                if (answer.Substring(0, 2) != "02")
                {
                    return "нет признака структуры";
                }
                sValue = answer.Substring(2, answer.Length - 2 - 6);

                return sValue;

            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// разбор 15.6.00.40.00.00.255.06
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public string analysisMetod15_40_00_06(string answer)
        {
            string sValue = string.Empty;
            int i = 0;

            answer = answer.Replace(" ", "");

            try
            {
                i = answer.IndexOf("E6E700");
                if (i < 0)
                {
                    return "нет признака ответа  E6E700";
                }

                answer = answer.Substring(i + 6, answer.Length - i - 6);

                int j = 0;
                // Unlike _01 to _05, this searches for titleNormalAnswer alone. A reply with a
                // non-zero status byte is therefore still found and can be reported by the check
                // below.
                j = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (j < 0)
                {
                    return "нет признака нормального ответа";
                }

                // Skips only the 6 title characters, so the next two characters are the status
                // byte.
                answer = answer.Substring(j + 6, answer.Length - j - 6);

                // "00" continues the parse, and any other status returns "Код ошибки " followed by
                // the BasicClass.HexToInt result for those two characters.
                if (answer.Substring(0, 2) != "00")
                {
                    return "Код ошибки " + (BasicClass.HexToInt(answer.Substring(0, 2))).ToString();
                }
                // Drops the status byte and the last 6 characters and returns the hex in between.
                // Fewer than 8 characters after the title throw and give string.Empty.
                sValue = answer.Substring(2, answer.Length - 2 - 6);

                return sValue;

            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// разбор 15.7.00.40.00.00.255.07
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public string analysisMetod15_40_00_07(string answer)
        {
            string sValue = string.Empty;
            int i = 0;

            answer = answer.Replace(" ", "");

            try
            {
                i = answer.IndexOf("E6E700");
                if (i < 0)
                {
                    return "нет признака ответа  E6E700";
                }

                answer = answer.Substring(i + 6, answer.Length - i - 6);

                int j = 0;
                // Same status-byte handling as analysisMetod15_40_00_06: the title alone is found,
                // a non-zero status is reported, and otherwise the middle hex is returned.
                j = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (j < 0)
                {
                    return "нет признака нормального ответа";
                }

                answer = answer.Substring(j + 6, answer.Length - j - 6);

                if (answer.Substring(0, 2) != "00")
                {
                    return "Код ошибки " + (BasicClass.HexToInt(answer.Substring(0, 2))).ToString();
                }

                sValue = answer.Substring(2, answer.Length - 2 - 6);

                return sValue;

            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// разбор 15.8.00.40.00.00.255.08
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public string analysisMetod15_40_00_08(string answer)
        {
            string sValue = string.Empty;
            int i = 0;

            answer = answer.Replace(" ", "");

            try
            {
                i = answer.IndexOf("E6E700");
                if (i < 0)
                {
                    return "нет признака ответа  E6E700";
                }

                answer = answer.Substring(i + 6, answer.Length - i - 6);

                int j = 0;
                // Same steps as analysisMetod15_40_00_06 and _07, and the result likewise ends 6
                // characters before the end of the reply.
                j = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (j < 0)
                {
                    return "нет признака нормального ответа";
                }

                answer = answer.Substring(j + 6, answer.Length - j - 6);

                if (answer.Substring(0, 2) != "00")
                {
                    return "Код ошибки " + (BasicClass.HexToInt(answer.Substring(0, 2))).ToString();
                }

                sValue = answer.Substring(2, answer.Length - 2 - 6);
                

                return sValue;

            }
            catch
            {
                return string.Empty;
            }

        }

        /// <summary>
        ///  разбор 15.9.00.40.00.00.255.09
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public string analysisMetod15_40_00_09(string answer)
        {
            string sValue = string.Empty;
            int i = 0;

            answer = answer.Replace(" ", "");

            try
            {
                i = answer.IndexOf("E6E700");
                if (i < 0)
                {
                    return "нет признака ответа  E6E700";
                }

                answer = answer.Substring(i + 6, answer.Length - i - 6);

                int j = 0;
                // Same steps as analysisMetod15_40_00_06, so the result never includes the status
                // byte or the last 6 characters.
                j = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (j < 0)
                {
                    return "нет признака нормального ответа";
                }

                answer = answer.Substring(j + 6, answer.Length - j - 6);

                if (answer.Substring(0, 2) != "00")
                {
                    return "Код ошибки " + (BasicClass.HexToInt(answer.Substring(0, 2))).ToString();
                }

                sValue = answer.Substring(2, answer.Length - 2 - 6);
                

                return sValue;

            }
            catch
            {
                return string.Empty;
            }

        }



        //15.4.0.4.0.0.255.0.1 Ответ на проверку подлинности
        public string actionMetod15_04_01(string answer)
        {        
            return string.Empty;
        }

        //15.4.0.4.0.0.255.0.2 Изменение пароля
        public string actionMetod15_04_02(string answer)
        {

            return string.Empty;
        }

        //15.4.0.4.0.0.255.0.3 Добавление объекта
        public string actionMetod15_04_03(string answer)
        {        
            return string.Empty;
        }

        //15.4.0.4.0.0.255.0.4 Удаление объекта
        public string actionMetod15_04_04(string answer)
        {         
            return string.Empty;
        }

        //15.4.0.4.0.0.255.0.5 Добавление пользователя
        public string actionMetod15_04_05(string answer)
        {          
            return string.Empty;
        }

        //15.4.0.4.0.0.255.0.6 Удаление пользователя
        public string actionMetod15_04_06(string answer)
        {         
            return string.Empty;
        }



        /// <summary>
        /// (%-%-%-%-%-%-%-%-%-%-%-%-%) для выборки измерений энергии усредненной ввиде: -%/-%/-%
        /// %-%-%-%-%  -% -% -%  0906 12 % %  11 %    020201 %
        /// TT021234 02 04 12 11 21 0906 12 34 56 78 12 34 12 11 56 020201 54
        /// 07307 36 37 38 83 16 80 54 36 01 82 06 05
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static string analysis15_020212(string answer)
        {
            // Fields are appended to str2, each followed by '$'. The result is therefore "", "a$",
            // "a$b$", "a$b$c$" or "a$b$c$d$", depending on how far the parse gets, or "-1" after
            // any exception.
            int iSpecialByteBeforeValue = -1;
            int iSpecialByteAfterValue = -1;

            string strData = string.Empty;

            int iQuality = -1;
            string str2 = ""; //признак 02
            Char symbolSplit = '$';

            int indexData = 0;

            answer = answer.Replace(" ", "");

            try
            {


                indexData = answer.IndexOf("E6E700");

                // Uses <= 0, so a marker at position 0 is treated like a missing one and returns
                // empty. The analysisMetod decoders accept a marker at position 0.
                if (indexData <= 0)
                {
                    return string.Empty;
                }

                answer = answer.Substring(indexData + 6, answer.Length - indexData - 6);

                // Skips a fixed 16 characters after the marker with no check on their content.
                answer = answer.Substring(16, answer.Length - 16);

                // The HexToInt result is discarded. If those 4 characters cannot be converted, or
                // the text is too short, the exception still ends the parse with "-1".
                BasicClass.HexToInt(answer.Substring(0, 4));

                answer = answer.Substring(4, answer.Length - 4);

                int indexFind = -1;
                // Only the first "020412" is used. If it is absent, str2 is still empty and the
                // method returns "".
                indexFind = answer.IndexOf("020412");//02 04 12
                if (indexFind >= 0)
                {
                    // Advances by 4, not 6, so the text now starts with "12", the last byte of the
                    // pattern.
                    answer = answer.Substring(indexFind + 4, answer.Length - indexFind - 4);

                    if (answer.Substring(0, 2) == "12")
                    {
                        // Reads the 4 hex characters after "12". For example, "120005..." stores
                        // HexToInt("0005"), and "$" is appended after it.
                        iSpecialByteBeforeValue = (int)BasicClass.HexToInt(answer.Substring(2, 4));
                        str2 = iSpecialByteBeforeValue.ToString() + symbolSplit;
                    }
                    else
                    {
                        return string.Empty;
                    }

                    // Moves past "12" and its 4 characters, so the next byte is at position 0.
                    answer = answer.Substring(6, answer.Length - 6);

                    //далее смотрим на 11 12 21
                    if (answer.Substring(0, 2) == "11")
                    {
                        // After an "11" byte, the following 2 characters are read as a second
                        // number. Any other byte returns only the first field.
                        iSpecialByteAfterValue = (int)BasicClass.HexToInt(answer.Substring(2, 2));
                        str2 = str2 + iSpecialByteAfterValue.ToString() + symbolSplit;
                    }
                    else
                    {
                        return str2;
                    }

                    answer = answer.Substring(4, answer.Length - 4);

                    // When "0906" follows, the next 12 characters are copied as text, unconverted,
                    // as the third field.
                    if (answer.Substring(0, 4) == "0906")
                    {
                        strData = answer.Substring(4, 12);
                        str2 = str2 + strData + symbolSplit;
                    }

                    // Skips 16 characters whether or not "0906" matched, and also drops the last 6
                    // characters of the reply. If fewer than 22 characters remain here, the
                    // exception gives "-1".
                    answer = answer.Substring(16, answer.Length - 16 - 6);
                    // Requires at least 8 characters so that the 2-character quality value after
                    // "020201" exists. Otherwise the result stops after the third field.
                    if ((answer.Length >= 8) && (answer.Substring(0, 6) == "020201"))
                    {
                        iQuality = (int)BasicClass.HexToInt(answer.Substring(6, 2));
                        str2 = str2 + iQuality.ToString() + symbolSplit;
                    }


                }

                return str2;

            }
            catch
            {
                return "-1";
            }
        }

        /// <summary>
        /// 02-03-0F : (09 type line)(06 length)(0000462E time in seconds)
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public static ResultDecodingRemainder analysis15_02030F(string answer)
        {
            // Returns null when the marker is missing or at position 0, or when parsing throws. It
            // returns the object from createResultDecodingRemainder, with fields left as the
            // factory set them, when "02030F" never occurs.
            int indexData = 0;

            answer = answer.Replace(" ", "");

            ResultDecodingRemainder resultDecodingRemainder = ResultDecodingRemainder.createResultDecodingRemainder();

            try
            {
                indexData = answer.IndexOf("E6E700");

                if (indexData <= 0)
                {
                    return null;
                }

                answer = answer.Substring(indexData + 6, answer.Length - indexData - 6);

                // The same fixed 16-character skip and the same discarded 4-character HexToInt
                // read as in analysis15_020212. A too-short or unconvertible prefix ends in the
                // catch and returns null.
                answer = answer.Substring(16, answer.Length - 16);

                BasicClass.HexToInt(answer.Substring(0, 4));

                answer = answer.Substring(4, answer.Length - 4);


                int indexFind = -1;
                indexFind = answer.IndexOf("02030F");
                if ((indexFind >= 0))
                {
                    // Matches and Split treat "02030F" literally, since it has no regex
                    // metacharacters, and the text is cut at every occurrence.
                    MatchCollection matches = new Regex("02030F").Matches(answer);
                    if (matches.Count > 0)
                    {

                        // The piece before the first marker is usually empty or of a length the
                        // loop skips, so it rarely yields a value.
                        String[] arrayDataTime = Regex.Split(answer, "02030F");
                        string remainder = string.Empty;

                        List<string> valueS = new List<string>();

                        foreach (string item in arrayDataTime)
                        {
                            // A piece of exactly 8 characters is taken whole as one value.
                            if ((!string.IsNullOrEmpty(item)) && (item.Length == 8))
                            {
                                valueS.Add(item);
                            }

                            // Pieces of 14 or more characters give their first 8 as a value.
                            // Pieces of 9 to 13 characters are ignored completely.
                            if (item.Length >= 14)
                            {
                                valueS.Add(item.Substring(0, 8));

                                if (item.Length > 14)
                                {
                                    // Only a piece longer than 14 sets the remainder: the text
                                    // after the first 8 characters, minus the last 6. For example,
                                    // "55667788DDEEFFAABBCC" adds "55667788" and sets the
                                    // remainder to "DDEEFF". A later long piece overwrites an
                                    // earlier remainder.
                                    remainder = item.Substring(8, item.Length - 8 - 6);
                                }


                            }
                        }

                        // All three fields are written together, only when at least one marker was
                        // found.
                        resultDecodingRemainder.typeValue = "02030F";
                        resultDecodingRemainder.valueS = valueS;
                        resultDecodingRemainder.remainder = remainder;
                    }

                }

                return resultDecodingRemainder;

            }
            catch
            {
                return null;
            }



        }

        /// <summary>
        /// Same as analysis15_02030F but splits on "02020F" and takes 6-character values. It
        /// returns null on a missing marker or an exception.
        /// </summary>
        public static ResultDecodingRemainder analysis15_02020F(string answer)
        {
            int indexData = 0;

            answer = answer.Replace(" ", "");

            ResultDecodingRemainder resultDecodingRemainder = ResultDecodingRemainder.createResultDecodingRemainder();

            try
            {
                indexData = answer.IndexOf("E6E700");

                if (indexData <= 0)
                {
                    return null;
                }

                answer = answer.Substring(indexData + 6, answer.Length - indexData - 6);

                answer = answer.Substring(16, answer.Length - 16);

                BasicClass.HexToInt(answer.Substring(0, 4));

                answer = answer.Substring(4, answer.Length - 4);


                int indexFind = -1;
                // A reply without "02020F" returns the freshly created result with its fields
                // untouched.
                indexFind = answer.IndexOf("02020F");
                if ((indexFind >= 0))
                {
                    MatchCollection matches = new Regex("02020F").Matches(answer);
                    if (matches.Count > 0)
                    {

                        String[] arrayDataTime = Regex.Split(answer, "02020F");
                        string remainder = string.Empty;

                        List<string> valueS = new List<string>();

                        foreach (string item in arrayDataTime)
                        {
                            // A piece of exactly 6 characters becomes a value as it is.
                            if ((!string.IsNullOrEmpty(item)) && (item.Length == 6))
                            {
                                valueS.Add(item);
                            }

                            // Pieces of 12 or more characters give their first 6 characters as a
                            // value. Lengths 7 to 11 are skipped.
                            if (item.Length >= 12)
                            {
                                valueS.Add(item.Substring(0, 6));

                                if (item.Length > 12)
                                {
                                    // For a piece longer than 12, the remainder is the text after
                                    // the value, minus the last 6 characters. For example, an
                                    // 18-character piece gives a 6-character remainder from
                                    // positions 6 to 11. The last such piece wins.
                                    remainder = item.Substring(6, item.Length - 6 - 6);
                                }


                            }
                        }

                        // typeValue records which pattern produced the values, so callers can tell
                        // this result from one made by analysis15_02030F.
                        resultDecodingRemainder.typeValue = "02020F";
                        resultDecodingRemainder.valueS = valueS;
                        resultDecodingRemainder.remainder = remainder;


                    }

                }

                return resultDecodingRemainder;

            }
            catch
            {
                return null;
            }
        }
    }
}
