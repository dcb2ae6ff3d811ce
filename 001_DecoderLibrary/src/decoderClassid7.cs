/*
 * Decodes hex-text answers for objects whose keys start with class 07, using four lookup tables
 * that createAllDictionary fills. A caller passes a key of the form class,object,attribute and a
 * request type to metodDecoder or metodNameParametersToMetod. Type 1 searches the attribute tables
 * and type 0 the method tables, and the delegate found is then invoked on the raw answer string.
 * Every decoder strips spaces, requires "E6E700" somewhere after index 0, finds a BasicClass
 * marker and slices fixed-width hex fields by character offset, returning string.Empty on a miss
 * or on any exception. analysis07_XX_03Month and analysis07_XX_03Indication carry a partial record
 * between calls in the static RemainderAnswer.remainderAnswer0703, so the blocks of one answer
 * must be decoded in order, starting with block 1, and must not be interleaved with other such
 * reads.
 */
using DefinitionLibrary;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DecoderLibrary
{
    /// <summary>
    /// Holds the four lookup tables as fields, which stay null until createAllDictionary or the
    /// individual create methods run. Calling metodDecoder or metodNameParametersToMetod with
    /// typeRequest 0 or 1 on a fresh instance therefore makes the foreach throw
    /// NullReferenceException.
    /// </summary>
    public class decoderClassid7 : abstraсtDecoderClass
    {
        /// <summary>
        /// Maps an attribute key to its display name. It is filled by createdictayNameParameters
        /// and read by metodNameParametersToMetod when typeRequest is 1.
        /// </summary>
        private Dictionary<string, string> dictayNameParameters;
        /// <summary>
        /// Maps an attribute key to the delegate that decodes its answer. It is filled by
        /// createDictayDecoderMetod and searched by metodDecoder when typeRequest is 1.
        /// </summary>
        private Dictionary<string, dgDecoderMetod> dictayDecoderMetod;
        /// <summary>
        /// Maps a method key to its display name and holds only five keys. It is read by
        /// metodNameParametersToMetod when typeRequest is 0, and because it is public, outside code
        /// can change it after it is built.
        /// </summary>
        public Dictionary<string, string> dictayNameParametersToMetod;
        /// <summary>
        /// Maps a method key to its decoder and is searched by metodDecoder when typeRequest is 0.
        /// It is public like the name table above, so entries added from outside become visible to
        /// lookups at once.
        /// </summary>
        public Dictionary<string, dgDecoderMetod> dictayDecoderMetodToMetod;
        /// <summary>
        /// Builds nothing, so all four tables are null until createAllDictionary is called.
        /// </summary>
        public decoderClassid7()
        {
        }

        /// <summary>
        /// Each create method assigns a fresh dictionary to its own field. Calling this again
        /// discards the earlier tables, including any edits made through the two public fields.
        /// </summary>
        public override void createAllDictionary()
        {
            //создание всех словарей - объектов сложного класса.
            createDictayDecoderMetod();
            createdictayNameParameters();
            createDictayDecoderMetodToMetod();
            createdictayNameParametersToMetod();
        }

        /// <summary>
        /// Finds the decoder for a key by scanning the chosen table pair by pair with ordinal
        /// string equality. Dictionary keys are unique, so this gives the same result as a direct
        /// key lookup. Any typeRequest other than 0 or 1, or a key missing from the chosen table,
        /// yields null, so callers must check the result before invoking it.
        /// </summary>
        public override dgDecoderMetod metodDecoder(string x, int typeRequest)
        {
            // определяем кодовое имя параметра и возвращаем ключ для словаря словарей,
            if (typeRequest == 1)// параметр
                foreach (KeyValuePair<string, dgDecoderMetod> pair in dictayDecoderMetod)
                {
                    if (pair.Key == x)
                        return pair.Value;
                }
            // When typeRequest is 1 and nothing matched, control also reaches this test, which is
            // then false, so the method falls through to null.
            if (typeRequest == 0)// метод инициализации
                foreach (KeyValuePair<string, dgDecoderMetod> pair in dictayDecoderMetodToMetod)
                {
                    if (pair.Key == x)
                        return pair.Value;
                }
            return null;
        }

        /// <summary>
        /// Runs the same scan as metodDecoder over the name tables, but a miss returns string.Empty
        /// rather than null. Example: key "07,01.00.99.01.00.255,04" with typeRequest 1 returns
        /// "период интегрирования". The same key with typeRequest 0 returns string.Empty, because
        /// the method-name table holds only attribute 01 keys.
        /// </summary>
        public override string metodNameParametersToMetod(string x, int typeRequest)
        {
// определяем кодовое имя параметра и возвращаем ключ для словаря словарей,
            if (typeRequest == 1)// параметр
                foreach (KeyValuePair<string, string> pair in dictayNameParameters)
                {
                    if (pair.Key == x)
                        return pair.Value;
                }
            if (typeRequest == 0)// метод инициализации
                foreach (KeyValuePair<string, string> pair in dictayNameParametersToMetod)
                {
                    if (pair.Key == x)
                        return pair.Value;
                }
            return string.Empty;
        }

        /// <summary>
        /// Fills the attribute decoder table. Within each object group, attributes 01 and 04 to 08
        /// share the generic analysis07_01_00_99_01_00_255_04 decoder, while 02 and 03 get decoders
        /// suited to that object's answer layout. Dictionary.Add throws ArgumentException on a
        /// repeated key, so one duplicated line stops the whole build.
        /// </summary>
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetod()
        {
            dictayDecoderMetod = new Dictionary<string, dgDecoderMetod>();
            //обязательные поля
            dictayDecoderMetod.Add("07,01.00.99.01.00.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            // Attribute 03 of the three 99.0x profile objects goes to analysis07_XX_03. That
            // decoder cuts 36-character column descriptions from a single answer and carries
            // nothing between calls.
            dictayDecoderMetod.Add("07,01.00.99.01.00.255,03", new dgDecoderMetod(analysis07_XX_03));
            dictayDecoderMetod.Add("07,01.00.99.01.00.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.01.00.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.01.00.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.01.00.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.01.00.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            // Attribute 02 of every profile and journal group in this table is routed to
            // analysis07_XX_02.
            dictayDecoderMetod.Add("07,01.00.99.01.00.255,02", new dgDecoderMetod(analysis07_XX_02));
            //необязательные поля
            dictayDecoderMetod.Add("07,01.00.99.02.00.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.02.00.255,03", new dgDecoderMetod(analysis07_XX_03));
            dictayDecoderMetod.Add("07,01.00.99.02.00.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.02.00.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.02.00.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.02.00.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.02.00.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.02.00.255,02", new dgDecoderMetod(analysis07_XX_02));

            //обязательные поля
            dictayDecoderMetod.Add("07,01.00.99.03.00.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.03.00.255,03", new dgDecoderMetod(analysis07_XX_03));
            dictayDecoderMetod.Add("07,01.00.99.03.00.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.03.00.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.03.00.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.03.00.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.03.00.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.99.03.00.255,02", new dgDecoderMetod(analysis07_XX_02));

            //суточнего профиля1
            dictayDecoderMetod.Add("07,01.00.98.02.00.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            // The two 98.0x objects use analysis07_XX_03Month for attribute 03. This is the
            // block-transfer variant that keeps a partial record in RemainderAnswer between calls.
            dictayDecoderMetod.Add("07,01.00.98.02.00.255,03", new dgDecoderMetod(analysis07_XX_03Month));
            dictayDecoderMetod.Add("07,01.00.98.02.00.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.98.02.00.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.98.02.00.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.98.02.00.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.98.02.00.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.98.02.00.255,02", new dgDecoderMetod(analysis07_XX_02));
            //месячный профиль1
            dictayDecoderMetod.Add("07,01.00.98.01.00.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.98.01.00.255,03", new dgDecoderMetod(analysis07_XX_03Month));
            dictayDecoderMetod.Add("07,01.00.98.01.00.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.98.01.00.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.98.01.00.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.98.01.00.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.98.01.00.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.98.01.00.255,02", new dgDecoderMetod(analysis07_XX_02));

            //Журнал событий0
            dictayDecoderMetod.Add("07,00.00.99.98.00.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            // Journal objects 99.98.00 to 99.98.09 take analysis07_JOURNALEVENT_03 for attribute
            // 03, which chooses among three block markers to locate the data.
            dictayDecoderMetod.Add("07,00.00.99.98.00.255,03", new dgDecoderMetod(analysis07_JOURNALEVENT_03));
            dictayDecoderMetod.Add("07,00.00.99.98.00.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.00.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.00.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.00.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.00.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.00.255,02", new dgDecoderMetod(analysis07_XX_02));

            //Журнал событий1
            dictayDecoderMetod.Add("07,00.00.99.98.01.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.01.255,03", new dgDecoderMetod(analysis07_JOURNALEVENT_03));
            dictayDecoderMetod.Add("07,00.00.99.98.01.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.01.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.01.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.01.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.01.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.01.255,02", new dgDecoderMetod(analysis07_XX_02));
            //Журнал событий2
            dictayDecoderMetod.Add("07,00.00.99.98.02.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.02.255,03", new dgDecoderMetod(analysis07_JOURNALEVENT_03));
            dictayDecoderMetod.Add("07,00.00.99.98.02.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.02.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.02.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.02.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.02.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.02.255,02", new dgDecoderMetod(analysis07_XX_02));

            //Журнал событий3
            dictayDecoderMetod.Add("07,00.00.99.98.03.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.03.255,03", new dgDecoderMetod(analysis07_JOURNALEVENT_03));
            dictayDecoderMetod.Add("07,00.00.99.98.03.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.03.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.03.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.03.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.03.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.03.255,02", new dgDecoderMetod(analysis07_XX_02));

            //Журнал событий4
            dictayDecoderMetod.Add("07,00.00.99.98.04.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.04.255,03", new dgDecoderMetod(analysis07_JOURNALEVENT_03));
            dictayDecoderMetod.Add("07,00.00.99.98.04.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.04.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.04.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.04.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.04.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.04.255,02", new dgDecoderMetod(analysis07_XX_02));

            //Журнал событий5
            dictayDecoderMetod.Add("07,00.00.99.98.05.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.05.255,03", new dgDecoderMetod(analysis07_JOURNALEVENT_03));
            dictayDecoderMetod.Add("07,00.00.99.98.05.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.05.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.05.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.05.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.05.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.05.255,02", new dgDecoderMetod(analysis07_XX_02));

            //Журнал событий6
            dictayDecoderMetod.Add("07,00.00.99.98.06.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.06.255,03", new dgDecoderMetod(analysis07_JOURNALEVENT_03));
            dictayDecoderMetod.Add("07,00.00.99.98.06.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.06.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.06.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.06.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.06.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.06.255,02", new dgDecoderMetod(analysis07_XX_02));

            //Журнал событий7
            dictayDecoderMetod.Add("07,00.00.99.98.07.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.07.255,03", new dgDecoderMetod(analysis07_JOURNALEVENT_03));
            dictayDecoderMetod.Add("07,00.00.99.98.07.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.07.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.07.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.07.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.07.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.07.255,02", new dgDecoderMetod(analysis07_XX_02));

            //Журнал событий8
            dictayDecoderMetod.Add("07,00.00.99.98.08.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.08.255,03", new dgDecoderMetod(analysis07_JOURNALEVENT_03));
            dictayDecoderMetod.Add("07,00.00.99.98.08.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.08.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.08.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.08.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.08.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.08.255,02", new dgDecoderMetod(analysis07_XX_02));

            //Журнал событий9
            dictayDecoderMetod.Add("07,00.00.99.98.09.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.09.255,03", new dgDecoderMetod(analysis07_JOURNALEVENT_03));
            dictayDecoderMetod.Add("07,00.00.99.98.09.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.09.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.09.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.09.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.09.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.99.98.09.255,02", new dgDecoderMetod(analysis07_XX_02));

            // Пороги 1ТО
            dictayDecoderMetod.Add("07,00.00.21.00.01.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            // The 21.00.01 object registers only attributes 01 and 03, so metodDecoder returns
            // null for any other attribute of it.
            dictayDecoderMetod.Add("07,00.00.21.00.01.255,03", new dgDecoderMetod(analysis07_XX_03Indication));

            // Пороги 2ТО
            dictayDecoderMetod.Add("07,00.00.21.00.02.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            // Attribute 03 of both 21.00.0x objects uses analysis07_XX_03Indication, which shares
            // RemainderAnswer.remainderAnswer0703 with analysis07_XX_03Month.
            dictayDecoderMetod.Add("07,00.00.21.00.02.255,03", new dgDecoderMetod(analysis07_XX_03Indication));
            // The 21.00.02 object has entries for 01, 03, 04, 07 and 08 only, so attributes 05 and
            // 06 return null.
            dictayDecoderMetod.Add("07,00.00.21.00.02.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.21.00.02.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,00.00.21.00.02.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            

            //Журнал событий по статотечту А3
            dictayDecoderMetod.Add("07,01.00.94.07.00.255,01", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            // The 94.07.00 object decodes attributes 03 and 02 with the FixedValue variants. These
            // read a block counter right after the E6E700 marker instead of searching for a column
            // marker.
            dictayDecoderMetod.Add("07,01.00.94.07.00.255,03", new dgDecoderMetod(analysis07_XX_03FixedValue));
            dictayDecoderMetod.Add("07,01.00.94.07.00.255,04", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.94.07.00.255,05", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.94.07.00.255,06", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.94.07.00.255,07", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            dictayDecoderMetod.Add("07,01.00.94.07.00.255,08", new dgDecoderMetod(analysis07_01_00_99_01_00_255_04));
            // In block 1, the attribute 02 variant starts its value 12 characters into the block
            // and trims 8 from its length, where the attribute 03 variant uses 8 and 4.
            dictayDecoderMetod.Add("07,01.00.94.07.00.255,02", new dgDecoderMetod(analysis07_XX_02FixedValue));

            //Равенство определяемой погрешности: Eр = |A+ - A-|
            dictayDecoderMetod.Add("07,01.00.94.07.03.255,02", new dgDecoderMetod(analysis07_XX_02FixedValueScale));

            // Returns the same instance stored in the field, so changes made through the returned
            // reference show up in later metodDecoder lookups.
            return dictayDecoderMetod;
        }

        /// <summary>
        /// Fills the display-name table, one name per attribute key. Its key set differs from the
        /// decoder table's: it includes 94.07.05 and has no 21.00.0x or 94.07.03 keys.
        /// metodNameParametersToMetod therefore returns string.Empty for those decoder keys, and
        /// metodDecoder returns null for the 94.07.05 keys.
        /// </summary>
        public override Dictionary<string, string> createdictayNameParameters() // списки
        {
            //кодовый идентификатор имеет вид {класc, имяобъекта, атрибут}

            dictayNameParameters = new Dictionary<string, string>();
            // All five profile groups use the same eight names, so a name on its own does not
            // identify the object it came from.
            dictayNameParameters.Add("07,01.00.99.01.00.255,01", "имя объекта");
            dictayNameParameters.Add("07,01.00.99.01.00.255,03", "захваченные объекты");
            dictayNameParameters.Add("07,01.00.99.01.00.255,04", "период интегрирования");
            dictayNameParameters.Add("07,01.00.99.01.00.255,05", "метод сортировки");
            dictayNameParameters.Add("07,01.00.99.01.00.255,06", "объект сортировки");
            dictayNameParameters.Add("07,01.00.99.01.00.255,07", "используемые записи");
            dictayNameParameters.Add("07,01.00.99.01.00.255,08", "записи профиля");
            dictayNameParameters.Add("07,01.00.99.01.00.255,02", "профиль");

            dictayNameParameters.Add("07,01.00.99.02.00.255,01", "имя объекта");
            dictayNameParameters.Add("07,01.00.99.02.00.255,03", "захваченные объекты");
            dictayNameParameters.Add("07,01.00.99.02.00.255,04", "период интегрирования");
            dictayNameParameters.Add("07,01.00.99.02.00.255,05", "метод сортировки");
            dictayNameParameters.Add("07,01.00.99.02.00.255,06", "объект сортировки");
            dictayNameParameters.Add("07,01.00.99.02.00.255,07", "используемые записи");
            dictayNameParameters.Add("07,01.00.99.02.00.255,08", "записи профиля");
            dictayNameParameters.Add("07,01.00.99.02.00.255,02", "профиль");

            dictayNameParameters.Add("07,01.00.99.03.00.255,01", "имя объекта");
            dictayNameParameters.Add("07,01.00.99.03.00.255,03", "захваченные объекты");
            dictayNameParameters.Add("07,01.00.99.03.00.255,04", "период интегрирования");
            dictayNameParameters.Add("07,01.00.99.03.00.255,05", "метод сортировки");
            dictayNameParameters.Add("07,01.00.99.03.00.255,06", "объект сортировки");
            dictayNameParameters.Add("07,01.00.99.03.00.255,07", "используемые записи");
            dictayNameParameters.Add("07,01.00.99.03.00.255,08", "записи профиля");
            dictayNameParameters.Add("07,01.00.99.03.00.255,02", "профиль");

            dictayNameParameters.Add("07,01.00.98.02.00.255,01", "имя объекта");
            dictayNameParameters.Add("07,01.00.98.02.00.255,03", "захваченные объекты");
            dictayNameParameters.Add("07,01.00.98.02.00.255,04", "период интегрирования");
            dictayNameParameters.Add("07,01.00.98.02.00.255,05", "метод сортировки");
            dictayNameParameters.Add("07,01.00.98.02.00.255,06", "объект сортировки");
            dictayNameParameters.Add("07,01.00.98.02.00.255,07", "используемые записи");
            dictayNameParameters.Add("07,01.00.98.02.00.255,08", "записи профиля");
            dictayNameParameters.Add("07,01.00.98.02.00.255,02", "профиль");

            dictayNameParameters.Add("07,01.00.98.01.00.255,01", "имя объекта");
            dictayNameParameters.Add("07,01.00.98.01.00.255,03", "захваченные объекты");
            dictayNameParameters.Add("07,01.00.98.01.00.255,04", "период интегрирования");
            dictayNameParameters.Add("07,01.00.98.01.00.255,05", "метод сортировки");
            dictayNameParameters.Add("07,01.00.98.01.00.255,06", "объект сортировки");
            dictayNameParameters.Add("07,01.00.98.01.00.255,07", "используемые записи");
            dictayNameParameters.Add("07,01.00.98.01.00.255,08", "записи профиля");
            dictayNameParameters.Add("07,01.00.98.01.00.255,02", "профиль");

            dictayNameParameters.Add("07,00.00.99.98.00.255,01", "имя объекта");
            dictayNameParameters.Add("07,00.00.99.98.00.255,03", "захваченные объекты");//для Журнал событий
            dictayNameParameters.Add("07,00.00.99.98.00.255,04", "период интегрирования");
            dictayNameParameters.Add("07,00.00.99.98.00.255,05", "метод сортировки");
            dictayNameParameters.Add("07,00.00.99.98.00.255,06", "объект сортировки");
            dictayNameParameters.Add("07,00.00.99.98.00.255,07", "используемые записи");
            // Journal groups name attributes 08 and 02 differently from profiles; their other six
            // names match the profile names.
            dictayNameParameters.Add("07,00.00.99.98.00.255,08", "записи Журнал событий");
            dictayNameParameters.Add("07,00.00.99.98.00.255,02", "Журнал событий");

            dictayNameParameters.Add("07,01.00.94.07.05.255,01", "имя объекта");
            dictayNameParameters.Add("07,01.00.94.07.05.255,03", "захваченные объекты");//для Журнал событий по статотечту А3
            dictayNameParameters.Add("07,01.00.94.07.05.255,04", "период интегрирования");
            dictayNameParameters.Add("07,01.00.94.07.05.255,05", "метод сортировки");
            dictayNameParameters.Add("07,01.00.94.07.05.255,06", "объект сортировки");
            dictayNameParameters.Add("07,01.00.94.07.05.255,07", "используемые записи");
            dictayNameParameters.Add("07,01.00.94.07.05.255,08", "записи Журнал событий");
            dictayNameParameters.Add("07,01.00.94.07.05.255,02", "Журнал событий");

            dictayNameParameters.Add("07,00.00.99.98.01.255,01", "имя объекта");
            dictayNameParameters.Add("07,00.00.99.98.01.255,03", "захваченные объекты");//для Журнал событий
            dictayNameParameters.Add("07,00.00.99.98.01.255,04", "период интегрирования");
            dictayNameParameters.Add("07,00.00.99.98.01.255,05", "метод сортировки");
            dictayNameParameters.Add("07,00.00.99.98.01.255,06", "объект сортировки");
            dictayNameParameters.Add("07,00.00.99.98.01.255,07", "используемые записи");
            dictayNameParameters.Add("07,00.00.99.98.01.255,08", "записи Журнал событий");
            dictayNameParameters.Add("07,00.00.99.98.01.255,02", "Журнал событий");

            dictayNameParameters.Add("07,00.00.99.98.02.255,01", "имя объекта");
            dictayNameParameters.Add("07,00.00.99.98.02.255,03", "захваченные объекты");//для Журнал событий
            dictayNameParameters.Add("07,00.00.99.98.02.255,04", "период интегрирования");
            dictayNameParameters.Add("07,00.00.99.98.02.255,05", "метод сортировки");
            dictayNameParameters.Add("07,00.00.99.98.02.255,06", "объект сортировки");
            dictayNameParameters.Add("07,00.00.99.98.02.255,07", "используемые записи");
            dictayNameParameters.Add("07,00.00.99.98.02.255,08", "записи Журнал событий");
            dictayNameParameters.Add("07,00.00.99.98.02.255,02", "Журнал событий");

            dictayNameParameters.Add("07,00.00.99.98.03.255,01", "имя объекта");
            dictayNameParameters.Add("07,00.00.99.98.03.255,03", "захваченные объекты");//для Журнал событий
            dictayNameParameters.Add("07,00.00.99.98.03.255,04", "период интегрирования");
            dictayNameParameters.Add("07,00.00.99.98.03.255,05", "метод сортировки");
            dictayNameParameters.Add("07,00.00.99.98.03.255,06", "объект сортировки");
            dictayNameParameters.Add("07,00.00.99.98.03.255,07", "используемые записи");
            dictayNameParameters.Add("07,00.00.99.98.03.255,08", "записи Журнал событий");
            dictayNameParameters.Add("07,00.00.99.98.03.255,02", "Журнал событий");

            dictayNameParameters.Add("07,00.00.99.98.04.255,01", "имя объекта");
            dictayNameParameters.Add("07,00.00.99.98.04.255,03", "захваченные объекты");//для Журнал событий
            dictayNameParameters.Add("07,00.00.99.98.04.255,04", "период интегрирования");
            dictayNameParameters.Add("07,00.00.99.98.04.255,05", "метод сортировки");
            dictayNameParameters.Add("07,00.00.99.98.04.255,06", "объект сортировки");
            dictayNameParameters.Add("07,00.00.99.98.04.255,07", "используемые записи");
            dictayNameParameters.Add("07,00.00.99.98.04.255,08", "записи Журнал событий");
            dictayNameParameters.Add("07,00.00.99.98.04.255,02", "Журнал событий");

            dictayNameParameters.Add("07,00.00.99.98.05.255,01", "имя объекта");
            dictayNameParameters.Add("07,00.00.99.98.05.255,03", "захваченные объекты");//для Журнал событий
            dictayNameParameters.Add("07,00.00.99.98.05.255,04", "период интегрирования");
            dictayNameParameters.Add("07,00.00.99.98.05.255,05", "метод сортировки");
            dictayNameParameters.Add("07,00.00.99.98.05.255,06", "объект сортировки");
            dictayNameParameters.Add("07,00.00.99.98.05.255,07", "используемые записи");
            dictayNameParameters.Add("07,00.00.99.98.05.255,08", "записи Журнал событий");
            dictayNameParameters.Add("07,00.00.99.98.05.255,02", "Журнал событий");

            dictayNameParameters.Add("07,00.00.99.98.06.255,01", "имя объекта");
            dictayNameParameters.Add("07,00.00.99.98.06.255,03", "захваченные объекты");//для Журнал событий
            dictayNameParameters.Add("07,00.00.99.98.06.255,04", "период интегрирования");
            dictayNameParameters.Add("07,00.00.99.98.06.255,05", "метод сортировки");
            dictayNameParameters.Add("07,00.00.99.98.06.255,06", "объект сортировки");
            dictayNameParameters.Add("07,00.00.99.98.06.255,07", "используемые записи");
            dictayNameParameters.Add("07,00.00.99.98.06.255,08", "записи Журнал событий");
            dictayNameParameters.Add("07,00.00.99.98.06.255,02", "Журнал событий");

            dictayNameParameters.Add("07,00.00.99.98.07.255,01", "имя объекта");
            dictayNameParameters.Add("07,00.00.99.98.07.255,03", "захваченные объекты");//для Журнал событий
            dictayNameParameters.Add("07,00.00.99.98.07.255,04", "период интегрирования");
            dictayNameParameters.Add("07,00.00.99.98.07.255,05", "метод сортировки");
            dictayNameParameters.Add("07,00.00.99.98.07.255,06", "объект сортировки");
            dictayNameParameters.Add("07,00.00.99.98.07.255,07", "используемые записи");
            dictayNameParameters.Add("07,00.00.99.98.07.255,08", "записи Журнал событий");
            dictayNameParameters.Add("07,00.00.99.98.07.255,02", "Журнал событий");

            dictayNameParameters.Add("07,00.00.99.98.08.255,01", "имя объекта");
            dictayNameParameters.Add("07,00.00.99.98.08.255,03", "захваченные объекты");//для Журнал событий
            dictayNameParameters.Add("07,00.00.99.98.08.255,04", "период интегрирования");
            dictayNameParameters.Add("07,00.00.99.98.08.255,05", "метод сортировки");
            dictayNameParameters.Add("07,00.00.99.98.08.255,06", "объект сортировки");
            dictayNameParameters.Add("07,00.00.99.98.08.255,07", "используемые записи");
            dictayNameParameters.Add("07,00.00.99.98.08.255,08", "записи Журнал событий");
            dictayNameParameters.Add("07,00.00.99.98.08.255,02", "Журнал событий");

            dictayNameParameters.Add("07,00.00.99.98.09.255,01", "имя объекта");
            dictayNameParameters.Add("07,00.00.99.98.09.255,03", "захваченные объекты");//для Журнал событий
            dictayNameParameters.Add("07,00.00.99.98.09.255,04", "период интегрирования");
            dictayNameParameters.Add("07,00.00.99.98.09.255,05", "метод сортировки");
            dictayNameParameters.Add("07,00.00.99.98.09.255,06", "объект сортировки");
            dictayNameParameters.Add("07,00.00.99.98.09.255,07", "используемые записи");
            dictayNameParameters.Add("07,00.00.99.98.09.255,08", "записи Журнал событий");
            dictayNameParameters.Add("07,00.00.99.98.09.255,02", "Журнал событий");

            dictayNameParameters.Add("07,01.00.94.07.00.255,01", "имя объекта");
            dictayNameParameters.Add("07,01.00.94.07.00.255,03", "захваченные объекты");//для Журнал событий
            dictayNameParameters.Add("07,01.00.94.07.00.255,04", "период интегрирования");
            dictayNameParameters.Add("07,01.00.94.07.00.255,05", "метод сортировки");
            dictayNameParameters.Add("07,01.00.94.07.00.255,06", "объект сортировки");
            dictayNameParameters.Add("07,01.00.94.07.00.255,07", "используемые записи");
            dictayNameParameters.Add("07,01.00.94.07.00.255,08", "записи Журнал событий");
            dictayNameParameters.Add("07,01.00.94.07.00.255,02", "Журнал событий");

            return dictayNameParameters;
        }

        /// <summary>
        /// Fills the method decoder table used when typeRequest is 0. Every entry maps attribute 01
        /// of an object to analysisInitialProfil, so the same one-byte extraction runs whichever
        /// object the key names. Fifteen objects are registered: five profiles and ten journals.
        /// </summary>
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetodToMetod()
        {
            dictayDecoderMetodToMetod = new Dictionary<string, dgDecoderMetod>();
            //обязательные поля
            dictayDecoderMetodToMetod.Add("07,01.00.99.01.00.255,01", new dgDecoderMetod(analysisInitialProfil));

            dictayDecoderMetodToMetod.Add("07,01.00.99.02.00.255,01", new dgDecoderMetod(analysisInitialProfil));

            //обязательные поля
            dictayDecoderMetodToMetod.Add("07,01.00.99.03.00.255,01", new dgDecoderMetod(analysisInitialProfil));

            //суточнего профиля1
            dictayDecoderMetodToMetod.Add("07,01.00.98.02.00.255,01", new dgDecoderMetod(analysisInitialProfil));

            //месячный профиль1
            dictayDecoderMetodToMetod.Add("07,01.00.98.01.00.255,01", new dgDecoderMetod(analysisInitialProfil));

            //Журнал событий1
            dictayDecoderMetodToMetod.Add("07,00.00.99.98.01.255,01", new dgDecoderMetod(analysisInitialProfil));

            //Журнал событий0
            dictayDecoderMetodToMetod.Add("07,00.00.99.98.00.255,01", new dgDecoderMetod(analysisInitialProfil));

            //Журнал событий2
            dictayDecoderMetodToMetod.Add("07,00.00.99.98.02.255,01", new dgDecoderMetod(analysisInitialProfil));

            //Журнал событий3
            dictayDecoderMetodToMetod.Add("07,00.00.99.98.03.255,01", new dgDecoderMetod(analysisInitialProfil));

            //Журнал событий4
            dictayDecoderMetodToMetod.Add("07,00.00.99.98.04.255,01", new dgDecoderMetod(analysisInitialProfil));

            //Журнал событий5
            dictayDecoderMetodToMetod.Add("07,00.00.99.98.05.255,01", new dgDecoderMetod(analysisInitialProfil));

            //Журнал событий6
            dictayDecoderMetodToMetod.Add("07,00.00.99.98.06.255,01", new dgDecoderMetod(analysisInitialProfil));

            //Журнал событий7
            dictayDecoderMetodToMetod.Add("07,00.00.99.98.07.255,01", new dgDecoderMetod(analysisInitialProfil));

            //Журнал событий8
            dictayDecoderMetodToMetod.Add("07,00.00.99.98.08.255,01", new dgDecoderMetod(analysisInitialProfil));

            //Журнал событий9
            dictayDecoderMetodToMetod.Add("07,00.00.99.98.09.255,01", new dgDecoderMetod(analysisInitialProfil));

            return dictayDecoderMetodToMetod;
        }

        /// <summary>
        /// Only the five profile objects have method names. The ten journal keys in the method
        /// decoder table therefore return string.Empty from metodNameParametersToMetod with
        /// typeRequest 0.
        /// </summary>
        public override Dictionary<string, string> createdictayNameParametersToMetod()
        {
            dictayNameParametersToMetod = new Dictionary<string, string>();
            dictayNameParametersToMetod.Add("07,01.00.99.01.00.255,01", "Инициализация коммерческого профиля");
            dictayNameParametersToMetod.Add("07,01.00.99.02.00.255,01", "Инициализация профиля1");
            dictayNameParametersToMetod.Add("07,01.00.99.03.00.255,01", "Инициализация  профиля");
            dictayNameParametersToMetod.Add("07,01.00.98.02.00.255,01", "Инициализация суточного профиля");
            dictayNameParametersToMetod.Add("07,01.00.98.01.00.255,01", "Инициализация месячного профиля");
            return dictayNameParametersToMetod;
        }

        /// <summary>
        /// Generic decoder for attributes 01 and 04 to 08. It returns the raw hex text from 8
        /// characters past the normal-answer marker up to 6 characters before the end, but only
        /// when the byte 6 characters past the marker is zero. The result is not parsed, so each
        /// caller interprets it.
        /// </summary>
        public string analysis07_01_00_99_01_00_255_04(string answer) //анализ и возвращение имени объекта
        {
            string s_format = string.Empty;
            // Removing spaces lets markers and offsets work on one contiguous hex string, where
            // every offset counts characters at two per byte. Only the space character is removed,
            // not tabs or line breaks.
            answer = answer.Replace(" ", string.Empty);
            try
            {
                int length = answer.Length;
                int signCurrentRequestPosition = 0; // начало текущего запроса в ответе
                // A marker at index 0 is treated like a missing one because the test is <= 0. The
                // titleNormalAnswer check below applies the same rule.
                if (answer.IndexOf("E6E700") <= 0)
                    return string.Empty;

                // This search starts at the beginning of the answer, not after E6E700, so it
                // returns the first occurrence anywhere in the text.
                signCurrentRequestPosition = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (signCurrentRequestPosition <= 0)
                    return string.Empty;

                // Parses the two characters 6 past the marker start as one byte, and any value
                // other than zero makes the method return empty. If the answer is too short for
                // these characters, Substring throws and the catch also yields empty.
                if (BasicClass.str_To_Byte(answer.Substring(signCurrentRequestPosition + 6, 2))[0] != 00) // ошибка
                    return string.Empty;// если ошибка, то ничего не возвращаем.

                s_format = string.Empty;
                // k is the payload length: the total minus the 8 characters from the marker start
                // and minus the trailing 6. Example: length 40 with the marker at 10 gives k = 40
                // - 6 - 10 - 8 = 16, so characters 18 to 33 are returned.
                int k = length - 6 - signCurrentRequestPosition - 8;// длина остатка.
                // A k of zero or less means there is no payload. An odd k would split a byte. Both
                // cases return empty.
                if (k > 0 && k % 2 == 0)
                    return answer.Substring(signCurrentRequestPosition + 8, (length - 6 - signCurrentRequestPosition) - 8); // забираем последний байт
                return string.Empty;
            }
            catch
            {
                // Any exception, whether from a short answer or an unparseable byte, becomes an
                // empty result instead of propagating to the caller.
                return string.Empty;
            }
        }

        /// <summary>
        /// Static helper that reads a counter. After the normal-answer marker it expects the pair
        /// "00" then "06", and returns the next eight hex characters converted by
        /// BasicClass.HexToInt, cast to int and printed in decimal. No table entry in this class
        /// points to it, so it runs only when called directly.
        /// </summary>
        public static string analysis07_XX_04(string answer) // возвращает счетчик профиля
        {
            string returnString = string.Empty;
            int signCurrentRequestPosition = 0; // начало текущего запроса в ответе

            answer = answer.Replace(" ", string.Empty);
            try
            {
                signCurrentRequestPosition = answer.IndexOf("E6E700");
                if (signCurrentRequestPosition <= 0)
                    return returnString;
                string answerColumns = answer.Substring(signCurrentRequestPosition + 6, answer.Length - signCurrentRequestPosition - 6);
                int answerBegin = -1;// начало анализируемого ответа
                // Unlike the E6E700 test above, this test accepts the marker at index 0 because it
                // checks < 0.
                answerBegin = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (answerBegin < 0)
                    return returnString;
                answerColumns = answer.Substring(answerBegin + 6, answer.Length - answerBegin - 6);
                // Both two-character checks must match, otherwise the result is empty. If fewer
                // than 12 characters follow the point 6 past the marker, Substring throws and the
                // catch returns empty.
                if (answerColumns.Substring(0, 2) == "00" && answerColumns.Substring(2, 2) == "06")
                    return ((int)BasicClass.HexToInt(answerColumns.Substring(4, 8))).ToString();
                return returnString;
            }
            catch
            {
                return returnString;
            }
        }

        /// <summary>
        /// Lists column identifiers from a block answer as 18-character hex chunks joined by "$",
        /// with no trailing separator. The count is the byte 10 characters past the signBlockAnswer
        /// marker. The loop starts at i = 1, so the first chunk begins 30 characters past the
        /// marker and each later one 18 further. Example: a count of 2 takes chunks at marker+30
        /// and marker+48 and gives "chunk1$chunk2".
        /// </summary>
        public string nameColumns(string answer) // возвращает список колонок в заданном формате
        {
            string s_format = string.Empty;
            answer = answer.Replace(" ", string.Empty);
            try
            {
                //FF0206 00010100620A0F
                //структура возвращаемого ответа - разделитель " ". {список объектов}{код объекта}{сдвиг}

                if (answer.IndexOf("E6E700") <= 0)
                    return string.Empty;
                int prefixBegian = -1;
                // If the marker is missing or at index 0, s_format stays empty and is returned as
                // is.
                prefixBegian = answer.IndexOf(BasicClass.signBlockAnswer);
                if (prefixBegian > 0)
                {
                    int numberOfEntries = Convert.ToInt32(answer.Substring(prefixBegian + 8, 2), 16); // количество колонок;
                    //FF020604 01 08|00 01 01 00 D3 03|50

                    int numberOfColumns = (int)BasicClass.HexToInt(answer.Substring(prefixBegian + 10, 2)); // количество колонок

                    // A count of 0 skips the loop and returns empty. If any chunk would run past
                    // the end of the answer, the catch returns empty and the chunks already built
                    // are discarded.
                    for (int i = 1; i <= numberOfColumns; i++)
                    {
                        if (i < numberOfColumns)
                        {
                            s_format = s_format + answer.Substring((prefixBegian + 10 + 2) + i * 18, 18) + "$";
                        }
                        else
                        {
                            s_format = s_format + answer.Substring((prefixBegian + 10 + 2) + i * 18, 18);
                        }
                    }
                }
                return s_format;
            }
            catch
            {
                return string.Empty;
            }
        }

        public void sortMetod()
        {
        }

        /// <summary>
        /// Returns the first entry of the form class,object,attribute whose class parses to 7 and
        /// whose attribute parses to 3, e.g. "07,01.00.99.01.00.255,03", or string.Empty if none
        /// match. Convert.ToInt32 throws FormatException on a non-numeric class or attribute, and
        /// this method does not catch it.
        /// </summary>
        public static string obisKodNameColumns(List<string> ls) // идентификатор класса =7 имеет атрибут = 3
        {
            foreach (string s in ls)
            {
                string[] separators = s.Split(',');
                // The field count is checked first, so entries without exactly two commas are
                // skipped before any parsing. Only the first match is returned, so list order
                // decides which entry wins.
                if (separators.Length == 3 && Convert.ToInt32(separators[0]) == 7 && Convert.ToInt32(separators[2]) == 3)
                    return s;
            }
            return string.Empty;
        }

        /// <summary>
        /// Works like obisKodNameColumns, but for attribute 2, and it also requires q to appear
        /// anywhere in the entry as an ordinal substring. An empty q matches every class 7
        /// attribute 2 entry, and a null q makes Contains throw ArgumentNullException.
        /// </summary>
        public static string obisCaptureValue(List<string> ls, string q) // идентификатор класса =7 имеет атрибут = 2
        {
            foreach (string s in ls)
            {
                string[] separators = s.Split(',');
                if (separators.Length == 3 && Convert.ToInt32(separators[0]) == 7 && Convert.ToInt32(separators[2]) == 2 && s.Contains(q))
                    return s;
            }
            return string.Empty;
        }

        /// <summary>
        /// Collects the class 7 descriptions with attribute 2 or 3 from a list of answer results,
        /// in first-seen order and without duplicates. Only the part of describCommand before the
        /// first "$" is used, so "07,01.00.99.01.00.255,02$extra" contributes
        /// "07,01.00.99.01.00.255,02".
        /// </summary>
        public static List<string> classid7(List<AnswerResult> ar) // дополняем список
        {
            //классификатор 7 имя объекта атрибут и имя атрибута
            List<string> lsobisCaptureValue = new List<string>();
            foreach (AnswerResult w in ar)
            {
                // Split('$')[0] returns the whole string when it contains no "$". A null
                // WtriteCommand or describCommand throws NullReferenceException out of this
                // method.
                string describCommand = (w.WtriteCommand.describCommand.Split('$'))[0];
                string[] separators = describCommand.Split(',');

                // Descriptions that do not split into exactly three fields are ignored.
                // Three-field descriptions with a non-numeric class or attribute throw
                // FormatException, which is not caught.
                if (separators.Length == 3)
                {
                    // The Contains check scans the list each time, which keeps the result unique
                    // without changing its order. An item already added under attribute 2 is not
                    // considered again for attribute 3.
                    if (Convert.ToInt32(separators[0]) == 7 && Convert.ToInt32(separators[2]) == 2 && (!lsobisCaptureValue.Contains(describCommand)))
                        lsobisCaptureValue.Add(describCommand);//predstavdlenie

                    if (Convert.ToInt32(separators[0]) == 7 && Convert.ToInt32(separators[2]) == 3 && (!lsobisCaptureValue.Contains(describCommand)))
                        lsobisCaptureValue.Add(describCommand);//predstavdlenie
                }
            }
            return lsobisCaptureValue;
        }

        /// <summary>
        /// Decoder registered for attribute 02 of profiles and journals. It finds the
        /// signValueString marker and reads header fields at fixed offsets: a column byte at +6, an
        /// eight-character count at +8 and four single bytes from +16 to +22. If the header is cut
        /// short, Substring throws and the catch returns empty.
        /// </summary>
        public string analysis07_XX_02(string answer)
        {
            string s_format = string.Empty;

            answer = answer.Replace(" ", string.Empty);
            try
            {
                if (answer.IndexOf("E6E700") <= 0)
                    return string.Empty;
                //FF020403 01 02 02 12 0006 09 0C 07E1060F0B2A001E0000 80000000000100000000 0200120000011002120210020F1610020F020F0900162000FF80000000000100000000
                //FF0204    01 02 02 12 0006 09 0C 07E1060F0B2A001E0000                    12 0006 09 0C 07E1060F0B2A001E0000                    12 0006 09 0C 07E1060F0B2A001E0000                   12 0006 09 0C 07E1060F0B2A001E0000                  12 0006 09 0C 07E1060F0B2A001E0000                  12 0006 09 0C 07E1060F0B2A001E0000                  16 0010 12 0800 12 0000 011002120210020F1610020F020F0900162000                             00 00010000010010020000011010020210060F2A17060F010F010D004F0F                00 00010000010010020000011010020210060F2A17060F010F010D00710F                 00 00010000010010020000011010020F0F00210F0F060F310F060F010F040029060F                     00 00010000010010020000011010020F0F00210F0F060F310F060F010F040029060F
                //маркер 398-401 ответа - хвост причиществен к ответной последовательности анализа не подлежит, 

                int prefixBegian = -1;
                // The marker is searched in the whole answer, not only after E6E700, and a marker
                // at index 0 skips the header reads.
                prefixBegian = answer.IndexOf(BasicClass.signValueString);
                if (prefixBegian > 0)
                {
                    int numberOfColumns = Convert.ToInt32(answer.Substring(prefixBegian + 6, 2), 16); // количество колонок;
                    int answerCount = (int)BasicClass.HexToInt(answer.Substring(prefixBegian + 8, 8));
                    int errorAnswer = (int)BasicClass.HexToInt(answer.Substring(prefixBegian + 16, 2));
                    int errusCode = (int)BasicClass.HexToInt(answer.Substring(prefixBegian + 18, 2));
                    int errorSection = (int)BasicClass.HexToInt(answer.Substring(prefixBegian + 20, 2));
                    int errorValue = (int)BasicClass.HexToInt(answer.Substring(prefixBegian + 22, 2));
                }
                return s_format;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns column descriptions as 36-character hex chunks starting 12 characters past the
        /// signNameColumns marker. Each chunk is followed by "$", including the last. The count is
        /// the byte 10 characters past the marker, read through HexToInt. Example: a count of 3
        /// with enough text gives "c1$c2$c3$", and if only two full chunks fit, "c1$c2$" is
        /// returned without error.
        /// </summary>
        public string analysis07_XX_03(string answer)
        {
            string returnString = string.Empty;

            answer = answer.Replace(" ", string.Empty);
            try
            {
                if (answer.IndexOf("E6E700") <= 0)
                    return string.Empty;
                int prefixBegian = -1;
                // A marker at index 0 counts as missing, and returnString then stays empty.
                prefixBegian = answer.IndexOf(BasicClass.signNameColumns);
                if (prefixBegian > 0)
                {
                    int numberOfEntries = Convert.ToInt32(answer.Substring(prefixBegian + 8, 2), 16); // количество колонок;
                    int numberOfColumns = (int)BasicClass.HexToInt(answer.Substring(prefixBegian + 10, 2)); // количество колонок
                    int lengthAnswer = answer.Length;

                    for (int i = 0; i < numberOfColumns; i++)
                    {
                        if (i < numberOfColumns)
                        {
                            // Stops before Substring would run past the end, so a truncated answer
                            // yields the complete chunks found so far instead of throwing.
                            if (lengthAnswer < (prefixBegian + 10 + 2) + (i + 1) * 36)
                                break;
                            returnString = returnString + answer.Substring((prefixBegian + 10 + 2) + i * 36, 36) + "$";
                        }
                        else
                        {
                            returnString = returnString + answer.Substring((prefixBegian + 10 + 2) + i * 36, 36);
                        }
                    }
                }
                return returnString; // Ответ  по службе ОФМ был пуст
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Extracts the same 36-character column chunks as analysis07_XX_03, with identical
        /// offsets, stopping rule and output format. No entry in the decoder table refers to it.
        /// </summary>
        public string analysis07_XX_0FixedValue(string answer)
        {
            string returnString = string.Empty;

            answer = answer.Replace(" ", string.Empty);
            try
            {
                //0001010062FF0003 0000 0002 020412 12 0006 0000 3999 12 7F0E 17 04 1100 011002120210020F1610020F020F0900162000|C401 02 12 7F0E 12 0000C4020104020412000F000200000027000A040400010003020412000F000300000029000A040400020003020412000F00050000002F005C040400040003020412000F00060000002504000700030204120010FFFF007FDE0400060003020412000F00070000002E000A04000800030204120010FFFF007FDE
                if (answer.IndexOf("E6E700") <= 0)
                    return string.Empty;
                int prefixBegian = -1;
                prefixBegian = answer.IndexOf(BasicClass.signNameColumns);
                if (prefixBegian > 0)
                {
                    int numberOfEntries = Convert.ToInt32(answer.Substring(prefixBegian + 8, 2), 16); // количество колонок;
                    int numberOfColumns = (int)BasicClass.HexToInt(answer.Substring(prefixBegian + 10, 2)); // количество колонок
                    int lengthAnswer = answer.Length;

                    for (int i = 0; i < numberOfColumns; i++)
                    {
                        if (i < numberOfColumns)
                        {
                            if (lengthAnswer < (prefixBegian + 10 + 2) + (i + 1) * 36)
                                break;
                            returnString = returnString + answer.Substring((prefixBegian + 10 + 2) + i * 36, 36) + "$";
                        }
                        else
                        {
                            returnString = returnString + answer.Substring((prefixBegian + 10 + 2) + i * 36, 36);
                        }
                    }
                }
                int answerBegin = answer.IndexOf("C402C100"); // начало значения в ответе
                return returnString; // Ответ  по службе ОФМ был пуст
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Decoder for attribute 03 of the 98.0x objects when the answer arrives in numbered
        /// blocks. Each call cuts 36-character records from the current block, each followed by
        /// "$". A record split across blocks is finished on the next call through the static
        /// RemainderAnswer.remainderAnswer0703. Answers that are not block transfers return empty.
        /// </summary>
        public string analysis07_XX_03Month(string answer)
        {
            string returnString = string.Empty;
            int signCurrentRequestPosition = 0; // начало текущего запроса в ответе

            answer = answer.Replace(" ", string.Empty);
            try
            {
                signCurrentRequestPosition = answer.IndexOf("E6E700");
                if (signCurrentRequestPosition <= 0)
                    return string.Empty;

                int blockTransferSign = -1; // наличие блочной передачи для расчета сдвига
                string answerColumns = answer.Substring(signCurrentRequestPosition + 6, answer.Length - signCurrentRequestPosition - 6);
                // signBlockTransferAnswer classifies the text after E6E700. A result containing
                // "NONO" means no block transfer, and that path returns an empty string.
                if (BasicClass.signBlockTransferAnswer(answerColumns).IndexOf("NONO") >= 0)
                    blockTransferSign = -1;
                else
                    blockTransferSign = 1;


                if (blockTransferSign > 0)
                {
                    // Offsets from here on are counted from the first character after the E6E700
                    // marker.
                    int beginAnswerSequence = signCurrentRequestPosition + 6;
                    // In block mode these 8 characters hold the block number.
                    // Block 1 starts a new sequence, so any remainder from an earlier sequence is
                    // discarded.
                    int numberOfColumns = Convert.ToInt32(answer.Substring(beginAnswerSequence + 8, 8), 16); // количество колонок или номер блока при блочной передачи
                    if (numberOfColumns == 1)
                        RemainderAnswer.remainderAnswer0703 = string.Empty;
                    // Moves past the 8 characters before the block number, the 8-character number
                    // itself and 4 more. The two reads that follow discard their results, but they
                    // still throw on a short answer, which the catch turns into an empty result.
                    beginAnswerSequence = beginAnswerSequence + 8 + 8 + 4;
                    Convert.ToInt32(answer.Substring(beginAnswerSequence, 2), 16); // количество колонок;
                    BasicClass.HexToInt(answer.Substring(beginAnswerSequence + 2, 2)); // количество байт в записи
                    // Skips the two bytes just read. On the first block, record data starts at
                    // this position.
                    beginAnswerSequence = beginAnswerSequence + 4;
                    // The number of records to cut is the count of non-overlapping "020412"
                    // matches in all the text after E6E700, not only in the data part. This count
                    // caps the loop below.
                    int mapeNameSign = Regex.Matches(answerColumns, "020412").Count; // метка для размачевания записей массива
                    answerColumns = answer.Substring(beginAnswerSequence, answer.Length - beginAnswerSequence);
                    // Continuation blocks put the saved partial record in front of the new data.
                    // This slice starts 26 characters past the marker start, four characters
                    // earlier than the first-block data start, and leaves off the final six
                    // characters. The record count grows by one for the record that the remainder
                    // completes.
                    if (numberOfColumns > 1 && !string.IsNullOrEmpty(RemainderAnswer.remainderAnswer0703))
                    {
                        answerColumns = RemainderAnswer.remainderAnswer0703 + answer.Substring(signCurrentRequestPosition + 6 + 8 + 8 + 4, answer.Length - signCurrentRequestPosition - 6 - 8 - 8 - 4 - 6);
                        mapeNameSign = mapeNameSign + 1;
                    }
                    string localValues = string.Empty;
                    // Cleared before the loop so that a block ending exactly on a record boundary
                    // leaves no stale remainder for the next call.
                    RemainderAnswer.remainderAnswer0703 = string.Empty;
                    for (int i = 0; i < mapeNameSign; i++)
                    {
                        // If fewer than 36 characters are left, the partial record is saved
                        // without its last six characters and the loop ends. Example: 80 data
                        // characters and three matches give two 36-character records, then 8
                        // characters left, of which the first 2 are saved.
                        if (answerColumns.Length < 36)
                        {
                            RemainderAnswer.remainderAnswer0703 = answerColumns.Substring(0, answerColumns.Length - 6);
                            break;
                        }
                        // If the loop ends because it reached mapeNameSign, whatever text is left
                        // is neither returned nor saved.
                        returnString = returnString + answerColumns.Substring(0, 36) + "$";
                        answerColumns = answerColumns.Substring(36, answerColumns.Length - 36);
                    }
                    return returnString;
                }
                else
                {
                    return returnString;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads a value that follows a block header placed directly after E6E700. The first 8
        /// characters are kept in sign, the next 8 are the block counter, and slicing below starts
        /// after those 16. A counter of 1 and a counter above 1 use different header layouts, and a
        /// counter of zero or less returns empty.
        /// </summary>
        public string analysis07_XX_03FixedValue(string answer)
        {
            string s_format = string.Empty;
            int signCurrentRequestPosition = 0; // начало текущего запроса в ответе

            answer = answer.Replace(" ", string.Empty);
            try
            {
                signCurrentRequestPosition = answer.IndexOf("E6E700"); ;
                if (signCurrentRequestPosition <= 0)
                    return string.Empty;

                string answerColumns = answer.Substring(signCurrentRequestPosition + 6, answer.Length - signCurrentRequestPosition - 6);
                string sign = answerColumns.Substring(0, 8);
                int counterBlocks = (int)BasicClass.HexToInt(answerColumns.Substring(8, 8));
                answerColumns = answerColumns.Substring(16, answerColumns.Length - 16);
                int beginValue = 0;
                // In block 1, the 4-character length field is followed by two one-byte fields. The
                // value therefore starts at offset 8 and is 4 characters shorter than twice the
                // length. Example: length 10 returns 16 characters from offset 8.
                if (counterBlocks == 1)
                {
                    beginValue = 8; // сдвиг значений при чтении блоками по 1 байту
                    int numberOfEntries = (int)BasicClass.HexToInt(answerColumns.Substring(0, 4)); // номер блока
                    BasicClass.HexToInt(answerColumns.Substring(4, 2)); // 01 последний блок
                    BasicClass.HexToInt(answerColumns.Substring(6, 2)); // 01 признак наличия информации - вроде бы как первый байт в answerColumns
                    return answerColumns.Substring(beginValue, 2 * numberOfEntries - 4);
                }
                else
                    if (counterBlocks > 1)
                {
                    // Later blocks carry only the length field, so the value starts at offset 4
                    // and spans twice the length. Example: length 10 returns 20 characters from
                    // offset 4. A length that runs past the text throws, and the catch returns
                    // empty.
                    beginValue = 4; // сдвиг значений при чтении блоками по 12 байт
                    int numberOfEntries = (int)BasicClass.HexToInt(answerColumns.Substring(0, 4)); // номер блока
                    return answerColumns.Substring(beginValue, 2 * numberOfEntries);
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Handles the header like analysis07_XX_03FixedValue, except that block 1 starts at offset
        /// 12 and drops 8 from twice the length. Example: length 10 returns 12 characters from
        /// offset 12. Later blocks are sliced the same way as in that method.
        /// </summary>
        public string analysis07_XX_02FixedValue(string answer)
        {
            string s_format = string.Empty;
            int signCurrentRequestPosition = 0; // начало текущего запроса в ответе

            answer = answer.Replace(" ", string.Empty);
            try
            {
                signCurrentRequestPosition = answer.IndexOf("E6E700"); ;
                if (signCurrentRequestPosition <= 0)
                    return string.Empty;
                string answerColumns = answer.Substring(signCurrentRequestPosition + 6, answer.Length - signCurrentRequestPosition - 6);
                string sign = answerColumns.Substring(0, 8);
                int counterBlocks = (int)BasicClass.HexToInt(answerColumns.Substring(8, 8));
                answerColumns = answerColumns.Substring(16, answerColumns.Length - 16);
                int beginValue = 0;
                if (counterBlocks == 1)
                {
                    beginValue = 12; // сдвиг значений при чтении блоками по 1 байту
                    int numberOfEntries = (int)BasicClass.HexToInt(answerColumns.Substring(0, 4)); // номер блока
                    BasicClass.HexToInt(answerColumns.Substring(4, 2)); // = 01 последний блок
                    BasicClass.HexToInt(answerColumns.Substring(6, 2)); // 01 признак наличия информации - вроде бы как первый байт в answerColumns
                    return answerColumns.Substring(beginValue, 2 * numberOfEntries - 4 - 4);
                }
                else
                    if (counterBlocks > 1)
                {
                    beginValue = 4; // сдвиг значений при чтении блоками по 12 байт
                    int numberOfEntries = (int)BasicClass.HexToInt(answerColumns.Substring(0, 4)); // номер блока
                    return answerColumns.Substring(beginValue, 2 * numberOfEntries);
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Follows the same steps and offsets as analysis07_XX_02FixedValue. It is the decoder
        /// registered for attribute 02 of 94.07.03.
        /// </summary>
        public string analysis07_XX_02FixedValueScale(string answer)
        {
            string s_format = string.Empty;
            int signCurrentRequestPosition = 0; // начало текущего запроса в ответе

            answer = answer.Replace(" ", string.Empty);
            try
            {
                signCurrentRequestPosition = answer.IndexOf("E6E700"); ;
                if (signCurrentRequestPosition <= 0)
                    return string.Empty;
                string answerColumns = answer.Substring(signCurrentRequestPosition + 6, answer.Length - signCurrentRequestPosition - 6);
                string sign = answerColumns.Substring(0, 8);
                int counterBlocks = (int)BasicClass.HexToInt(answerColumns.Substring(8, 8));
                answerColumns = answerColumns.Substring(16, answerColumns.Length - 16);
                int beginValue = 0;
                if (counterBlocks == 1)
                {
                    beginValue = 12; // сдвиг значений при чтении блоками по 1 байту
                    int numberOfEntries = (int)BasicClass.HexToInt(answerColumns.Substring(0, 4)); // номер блока
                    BasicClass.HexToInt(answerColumns.Substring(4, 2)); // = 01 последний блок
                    BasicClass.HexToInt(answerColumns.Substring(6, 2)); // 01 признак наличия информации - вроде бы как первый байт в answerColumns
                    return answerColumns.Substring(beginValue, 2 * numberOfEntries - 4 - 4);
                }
                else
                    if (counterBlocks > 1)
                {
                    beginValue = 4; // сдвиг значений при чтении блоками по 12 байт
                    int numberOfEntries = (int)BasicClass.HexToInt(answerColumns.Substring(0, 4)); // номер блока
                    return answerColumns.Substring(beginValue, 2 * numberOfEntries);
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Decoder for attribute 03 of the 21.00.0x objects. It chooses a path by two markers:
        /// "C402C1" alone selects the block path, which keeps a partial record across calls in
        /// RemainderAnswer.remainderAnswer0703, and "C401C1" alone selects the single-answer path.
        /// Records are 36 characters, each preceded by "$", e.g. "$r1$r2". If both markers are
        /// present, or neither, the result is empty.
        /// </summary>
        public string analysis07_XX_03Indication(string answer)
        {
            string returnString = string.Empty;
            int signCurrentRequestPosition = 0; // начало текущего запроса в ответе

            answer = answer.Replace(" ", string.Empty);
            try
            {
                signCurrentRequestPosition = answer.IndexOf("E6E700");
                if (signCurrentRequestPosition <= 0)
                    return returnString;

                int blockTransferSign = -1; // наличие блочной передачи для расчета сдвига
                // The trailing six characters are trimmed first, so neither path sees them. The
                // second Substring then starts right after the E6E700 marker.
                string answerAll = answer.Substring(0, answer.Length - 6);
                answerAll = answerAll.Substring(signCurrentRequestPosition + 6, answerAll.Length - signCurrentRequestPosition - 6);
                int indexEnd = -1;// начало анализируемого ответа
                indexEnd = answerAll.IndexOf("C401C1");
                string yesEndMassage = "C402C1";
                BasicClass.signBlockTransferAnswer(answerAll);
                if (answerAll.IndexOf(yesEndMassage) >= 0)
                    blockTransferSign = 1;
                else
                    blockTransferSign = -1;

                if (blockTransferSign > 0 && indexEnd < 0)
                {
                    // Drops 8 characters, then takes the block number from the next 8.
                    answerAll = answerAll.Substring(0 + 8, answerAll.Length - 8);
                    int numberOfColumns = (int)BasicClass.HexToInt(answerAll.Substring(0, 8)); // количество колонок;
                    answerAll = answerAll.Substring(8, answerAll.Length - 8);
                    // Block 1 clears the shared remainder and skips an 8-character header. That
                    // header holds a 4-character length and two one-byte fields, none of which
                    // limit how many records are read.
                    if (numberOfColumns == 1)
                    {
                        RemainderAnswer.remainderAnswer0703 = string.Empty;
                        int numberOfEntries = (int)BasicClass.HexToInt(answerAll.Substring(0, 4));  // количество байт данных в последовательности
                        int lastBlock = Convert.ToInt32(answerAll.Substring(4, 2), 16); // = 01 последний блок
                        int signData = (int)BasicClass.HexToInt(answerAll.Substring(6, 2));
                        answerAll = answerAll.Substring(8, answerAll.Length - 8);
                    }
                    // Later blocks skip a 4-character field, and a saved remainder is placed in
                    // front so that this block's first characters complete its record. A block
                    // number of zero or less takes neither branch, and records then start right
                    // after the block number.
                    if (numberOfColumns > 1)
                    {
                        if (!string.IsNullOrEmpty(RemainderAnswer.remainderAnswer0703))
                            answerAll = RemainderAnswer.remainderAnswer0703 + answerAll.Substring(4, answerAll.Length - 4);
                        if (string.IsNullOrEmpty(RemainderAnswer.remainderAnswer0703))
                            answerAll = answerAll.Substring(4, answerAll.Length - 4);
                    }
                    int i = 0;
                    // Cuts every complete 36-character record. Unlike analysis07_XX_03Month, the
                    // count is limited only by the text length. Example: 100 characters give
                    // "$r1$r2", and 28 characters are saved.
                    while (answerAll.Length >= 36)
                    {
                        if (i == 0)
                            returnString = "$" + answerAll.Substring(0, 36);
                        if (i > 0)
                            returnString = returnString + "$" + answerAll.Substring(0, 36);
                        answerAll = answerAll.Substring(36, answerAll.Length - 36);
                        i = i + 1;
                    }
                    // The leftover is saved whole, whatever its length, for the next block. An
                    // exact fit clears the remainder.
                    if (answerAll.Length > 0)
                        RemainderAnswer.remainderAnswer0703 = answerAll;
                    if (answerAll.Length == 0)
                        RemainderAnswer.remainderAnswer0703 = string.Empty;
                    return returnString;
                }
                else
                {
                    // Single-answer path: it skips 8 characters, reads a one-byte length and a
                    // one-byte flag of 2 characters each, then cuts records from what follows. It
                    // never touches the remainder, so any leftover shorter than 36 characters is
                    // dropped.
                    if (blockTransferSign < 0 && indexEnd >= 0)
                    {
                        answerAll = answerAll.Substring(0 + 8, answerAll.Length - 8);
                        int numberOfEntries = (int)BasicClass.HexToInt(answerAll.Substring(0, 2));  // количество байт данных в последовательности
                        int signData = (int)BasicClass.HexToInt(answerAll.Substring(2, 2));
                        answerAll = answerAll.Substring(4, answerAll.Length - 4);
                        int i = 0;
                        while (answerAll.Length >= 36)
                        {
                            if (i == 0)
                                returnString = "$" + answerAll.Substring(0, 36);
                            if (i > 0)
                                returnString = returnString + "$" + answerAll.Substring(0, 36);
                            answerAll = answerAll.Substring(36, answerAll.Length - 36);
                            i = i + 1;
                        }
                        return returnString;
                    }
                    return returnString;
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Decoder for attribute 03 of the journal objects. It searches for three BasicClass
        /// markers and decides by which are present, with a marker at index 0 counting as absent.
        /// The three accepted cases are the Uan marker alone, the block marker without the end
        /// marker, and the end marker without the block marker.
        /// </summary>
        public string analysis07_JOURNALEVENT_03(string answer)
        {
            string returnString = string.Empty;

            answer = answer.Replace(" ", string.Empty);
            try
            {
                if (answer.IndexOf("E6E700") <= 0)
                    return string.Empty;
                int indexSignEndBlock = -1;
                int indexSignBlock = -1;
                int indexSignUanBlock = -1;
                indexSignEndBlock = answer.IndexOf(BasicClass.signEndBlockAnswer);
                indexSignBlock = answer.IndexOf(BasicClass.signBlockAnswer);
                indexSignUanBlock = answer.IndexOf(BasicClass.signUanBlockAnswer);
                // Uan case: two one-byte fields are read at +8 and +10, and the data runs from 12
                // characters past the marker to six characters before the end of the answer.
                // Example: length 100 with the marker at 20 returns 62 characters, positions 32 to
                // 93.
                if (indexSignUanBlock > 0 && indexSignBlock < 0 && indexSignEndBlock < 0)
                {
                    int numberOfEntries = (int)BasicClass.HexToInt(answer.Substring(indexSignUanBlock + 8, 2)); // номер первого блока;//FF0203 010400 08 00 0100620900FF
                    int signUN = (int)BasicClass.HexToInt(answer.Substring((indexSignUanBlock + 8) + 2, 2)); // сигнатура UN
                    return answer.Substring((indexSignUanBlock + 8) + 4, answer.Length - 6 - indexSignUanBlock - 12);
                }
                else
                {
                    // Block case, taken whether or not the Uan marker is present. The header holds
                    // an 8-character block number at +8, a 4-character byte count at +16 and two
                    // one-byte fields at +20 and +22. The data starts at +24, so its length is two
                    // characters per counted byte minus the four those fields take. Example: a
                    // count of 30 returns 56 characters.
                    if (indexSignBlock > 0 && indexSignEndBlock < 0)
                    {
                        int numberOfEntries = (int)BasicClass.HexToInt(answer.Substring(indexSignBlock + 8, 8)); // номер первого блока;
                        int countBytes = (int)BasicClass.HexToInt(answer.Substring((indexSignBlock + 8) + 8, 4)); // количество байт данных в последовательности
                        int signN00 = (int)BasicClass.HexToInt(answer.Substring((indexSignBlock + 8) + 8 + 4, 2)); // сигнатура N00
                        int signT07 = (int)BasicClass.HexToInt(answer.Substring((indexSignBlock + 8) + 8 + 4 + 2, 2)); // сигнатура T07
                        string answerBlock = answer.Substring(indexSignBlock + 8 + 8 + 8, answer.Length - 6 - indexSignBlock - 24);
                        return answer.Substring(indexSignBlock + 8 + 8 + 4 + 4, 2 * countBytes - 4); //FF 02010300 08 02 00 1E 00 03 07 E0 08 0200620900FF0FC10A0F090100000107E0080C0C030F17210082000040260000001E000307E0080C0C0E0F111400820000402600000004000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000007E0080000000000000000000000000
                    }
                    else
                    {
                        // End case: same header as the block case, but the slice starts at +20,
                        // keeps the two one-byte fields and takes two characters per counted byte.
                        // Example: a count of 30 returns 60 characters. A count that runs past the
                        // answer throws, and the catch returns empty.
                        if (indexSignEndBlock > 0 && indexSignBlock < 0)
                        {
                            int numberOfEntries = (int)BasicClass.HexToInt(answer.Substring(indexSignEndBlock + 8, 8)); // номер блока;
                            int countBytes = (int)BasicClass.HexToInt(answer.Substring((indexSignEndBlock + 8) + 8, 4)); // количество байт данных в последовательности
                            int signN00 = (int)BasicClass.HexToInt(answer.Substring((indexSignEndBlock + 8) + 8 + 4, 2));
                            int signT07 = (int)BasicClass.HexToInt(answer.Substring((indexSignEndBlock + 8) + 8 + 4 + 2, 2));
                            return answer.Substring(indexSignEndBlock + 8 + 8 + 4, 2 * countBytes);
                        }
                        // Reached when both the block and end markers are found, or when neither
                        // is found and the Uan case did not apply.
                        return returnString;
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Decoder for every method-table entry, used with typeRequest 0. After E6E700 it finds the
        /// signTitleNormalMetodWhithParameters marker, skips 8 characters from its start and
        /// returns the next two characters, which form one byte in hex. A missing marker or a tail
        /// shorter than two characters returns empty.
        /// </summary>
        public static string analysisInitialProfil(string answer)
        {
            string s_format = string.Empty;
            int signCurrentRequestPosition = 0; // начало текущего запроса в ответе

            answer = answer.Replace(" ", string.Empty);
            try
            {
                signCurrentRequestPosition = answer.IndexOf("E6E700");
                if (signCurrentRequestPosition <= 0)
                    return s_format;
                string answerColumns = answer.Substring(signCurrentRequestPosition + 6, answer.Length - signCurrentRequestPosition - 6);
                int indexEnd = -1;// начало анализируемого ответа
                // The search covers only the text after E6E700, and here a marker at index 0 of
                // that text is accepted.
                indexEnd = answerColumns.IndexOf(BasicClass.signTitleNormalMetodWhithParameters);
                if (indexEnd < 0)
                    return s_format;

                answerColumns = answerColumns.Substring(indexEnd + 8, answerColumns.Length - indexEnd - 8);
                return answerColumns.Substring(0, 2);
            }
            catch
            {
                return s_format;
            }
        }
    }
}
