/*
 * Maps parameter keys such as "01,00.00.129.02.00.255,02" to decoding delegates and to display
 * labels, and turns a meter's hex response text into a readable value. createAllDictionary must
 * run first, because it builds the two filled tables and two empty ones, and until then the lookup
 * methods read null fields. A caller gets a delegate from metodDecoder by key and request type and
 * invokes it with the raw response, while metodNameParametersToMetod supplies the matching label.
 * Each decoder removes spaces, looks for the "E6E700" marker and slices fixed character offsets.
 * Most failures come back as error text rather than exceptions.
 */
using System;
using System.Collections.Generic;
using DefinitionLibrary;

namespace DecoderLibrary {
    /// <summary>
    /// Implements the abstract decoder contract from DefinitionLibrary. All decoding works on hex
    /// text, where each pair of characters is compared or sliced as one byte.
    /// </summary>
    public class decoderClassid1 : abstraсtDecoderClass {
        /// <summary>
        /// Key-to-label table filled by createdictayNameParameters and read by
        /// metodNameParametersToMetod when typeRequest is 1.
        /// </summary>
        private Dictionary<string, string> dictayNameParameters;
        /// <summary>
        /// Key-to-delegate table filled by createDictayDecoderMetod. Many keys share one delegate,
        /// so editing a shared decoder changes the result for every key bound to it.
        /// </summary>
        private Dictionary<string, dgDecoderMetod> dictayDecoderMetod;

        /// <summary>
        /// Label table consulted when typeRequest is 0. createdictayNameParametersToMetod leaves it
        /// empty, so those lookups return string.Empty unless a caller adds entries through this
        /// public field.
        /// </summary>
        public Dictionary<string, string> dictayNameParametersToMetod;
        /// <summary>
        /// Delegate table consulted when typeRequest is 0. It is created empty, so metodDecoder
        /// returns null for it until a caller adds entries.
        /// </summary>
        public Dictionary<string, dgDecoderMetod> dictayDecoderMetodToMetod;

        /// <summary>
        /// Leaves all four tables null; any lookup before createAllDictionary throws
        /// NullReferenceException inside the foreach.
        /// </summary>
        public decoderClassid1() {

        }
        /// <summary>
        /// Rebuilds all four tables from scratch. Each create method assigns a new Dictionary, so
        /// calling this again discards earlier contents, including entries a caller added to the
        /// public tables, and never trips the duplicate-key exception of Add.
        /// </summary>
        public override void createAllDictionary() {
            createDictayDecoderMetod();
            createdictayNameParameters();
            createDictayDecoderMetodToMetod();
            createdictayNameParametersToMetod();
        }
        /// <summary>
        /// Finds the decoder for key x by scanning the chosen table and comparing keys with ordinal
        /// string equality. typeRequest 1 selects the filled private table and 0 selects the
        /// ToMetod table; any other value, or a key with no match, yields null. For example, x =
        /// "01,00.00.42.00.00.255,02" with typeRequest 1 returns analysis01_00_00_42_00_00_255_02.
        /// </summary>
        public override dgDecoderMetod metodDecoder(string x, Int32 typeRequest) {
            switch (typeRequest) {
                case 1:
                    // Keys are unique, so the first match is the only match; a miss falls through
                    // to null instead of throwing KeyNotFoundException as an indexer would.
                    foreach (KeyValuePair<string, dgDecoderMetod> kvp in dictayDecoderMetod) {
                        if (kvp.Key == x) {
                            return kvp.Value;
                        }
                    }
                    break;
                case 0:
                    foreach (KeyValuePair<string, dgDecoderMetod> kvp in dictayDecoderMetodToMetod) {
                        if (kvp.Key == x) {
                            return kvp.Value;
                        }
                    }
                    break;
            }
            return null;
        }
        /// <summary>
        /// Returns the display label for key x using the same typeRequest rule as metodDecoder. A
        /// miss or an unknown typeRequest gives string.Empty rather than null.
        /// </summary>
        public override string metodNameParametersToMetod(string x, Int32 typeRequest) {

            switch (typeRequest) {
                case 1:
                    foreach (KeyValuePair<string, string> kvp in dictayNameParameters) {
                        if (kvp.Key == x) {
                            return kvp.Value;
                        }
                    }
                    break;
                case 0:
                    foreach (KeyValuePair<string, string> kvp in dictayNameParametersToMetod) {
                        if (kvp.Key == x) {
                            return kvp.Value;
                        }
                    }
                    break;
            }
            return string.Empty;

        }
        /// <summary>
        /// Keys have three comma-separated parts with six dot-separated numbers in the middle, and
        /// lookups must match that exact text, leading zeros included. Dictionary.Add throws
        /// ArgumentException on a duplicate key, so each key may appear only once in this method.
        /// </summary>
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetod() {
            dictayDecoderMetod = new Dictionary<string, dgDecoderMetod>();
            //"01 00 00 129 02 00 255 02" = Параметры транспарентного режима 
            dictayDecoderMetod.Add("01,00.00.129.02.00.255,02", analysis01_00_00_129_02_00_255_02);
            // This ",01" key is bound to the class-name routine, which requires "09" and then
            // "06" after C401C100.
            dictayDecoderMetod.Add("01,00.00.129.02.00.255,01", analysis01_00_00_129_00_00_255_01);
            //"01 00 00 42 00 00 255 02" = Изготовитель счетчика 
            dictayDecoderMetod.Add("01,00.00.42.00.00.255,02", analysis01_00_00_42_00_00_255_02);
            //"01 00 00 129 01 00 255 02" = Прямая установка времени 
            dictayDecoderMetod.Add("01,00.00.129.01.00.255,02", analysis01_00_00_129_01_00_255_02);
            //"01 00 00 96 01 00 255 02" = Заводской номер счетчика 
            dictayDecoderMetod.Add("01,00.00.96.01.00.255,02", analysis01_00_00_96_01_00_255_02);
            //"01 00 00 96 01 01 255 02" = Тип счетчика
            dictayDecoderMetod.Add("01,00.00.96.01.01.255,02", analysis01_00_00_96_01_02_255_02);
            //"01 00 00 96 01 02 255 02" = Версия метрологического ПО 
            dictayDecoderMetod.Add("01,00.00.96.01.02.255,02", analysis01_00_00_96_01_02_255_02);
            //"01 00 00 96 01 03 255 02" = Версия коммуникационного ПО 
            dictayDecoderMetod.Add("01,00.00.96.01.03.255,02", analysis01_00_00_96_01_00_255_02);
            //"01 00 00 96 01 04 255 02" = Дата выпуска счетчика
            dictayDecoderMetod.Add("01,00.00.96.01.04.255,02", analysis01_00_00_96_01_00_255_02);
            //"01 00 00 96 01 05 255 02" = Серийный номер пульта 
            dictayDecoderMetod.Add("01,00.00.96.01.05.255,02", analysis01_00_00_96_01_05_255_02);
            //"01 00 00 96 01 06 255 02" = Версия спецификации СПОДЭС 
            dictayDecoderMetod.Add("01,00.00.96.01.06.255,02", analysis01_00_00_96_01_00_255_02);
            //"01 01 00 04 02 00 255 02" = Коэффициент трансформации по току 
            dictayDecoderMetod.Add("01,01.00.04.02.00.255,02", analysis01_00_00_96_01_00_255_02);
            //"01 01 00 04 03 00 255 02" = Коэффициент трансформации по напряжению 
            dictayDecoderMetod.Add("01,01.00.04.03.00.255,02", analysis01_00_00_96_01_00_255_02);
            //"01 00 00 96 01 10 255 02" = Данные точки учета
            dictayDecoderMetod.Add("01,00.00.96.01.10.255,02", analysis01_00_00_96_01_00_255_02);
            //"01 01 00 00 03 03 255 02" = Постоянная счетчика для активной энергии 
            dictayDecoderMetod.Add("01,01.00.00.03.03.255,02", analysis01_00_00_96_01_00_255_02);
            //"01 01 00 00 03 04 255 02" = Постоянная счетчика для реактивной энергии
            dictayDecoderMetod.Add("01,01.00.00.03.04.255,02", analysis01_00_00_96_01_00_255_02);
            //"01 00 00 129 00 00 255" = Имя класса и код протокола
            dictayDecoderMetod.Add("01,00.00.129.00.00.255,01", analysis01_00_00_129_00_00_255_01);
            // The ,01 and ,02 keys of this group and the next four differ only in the third number
            // (00 to 04) and share the same two decoders, so all five groups decode identically.
            dictayDecoderMetod.Add("01,00.00.129.00.00.255,02", analysis01_00_00_129_00_00_255_02);
            //"01 00 01 129 00 00 255" = Имя класса и код протокола
            dictayDecoderMetod.Add("01,00.01.129.00.00.255,01", analysis01_00_00_129_00_00_255_01);
            dictayDecoderMetod.Add("01,00.01.129.00.00.255,02", analysis01_00_00_129_00_00_255_02);
            //"01 00 02 129 00 00 255" = Имя класса и код протокола
            dictayDecoderMetod.Add("01,00.02.129.00.00.255,01", analysis01_00_00_129_00_00_255_01);
            dictayDecoderMetod.Add("01,00.02.129.00.00.255,02", analysis01_00_00_129_00_00_255_02);
            //"01 00 03 129 00 00 255" = Имя класса и код протокола
            dictayDecoderMetod.Add("01,00.03.129.00.00.255,01", analysis01_00_00_129_00_00_255_01);
            dictayDecoderMetod.Add("01,00.03.129.00.00.255,02", analysis01_00_00_129_00_00_255_02);
            //"01 00 04 129 00 00 255" = Имя класса и код протокола
            dictayDecoderMetod.Add("01,00.04.129.00.00.255,01", analysis01_00_00_129_00_00_255_01);
            dictayDecoderMetod.Add("01,00.04.129.00.00.255,02", analysis01_00_00_129_00_00_255_02);

            //Режим телеметрии
            dictayDecoderMetod.Add("01,00.00.96.04.02.255,02", analysis01_00_00_96_01_00_255_02);

            //Режим телеметрического выхода
            dictayDecoderMetod.Add("01,00.00.96.04.03.255,02", analysis01_00_00_96_01_00_255_02);

            // Every key from here to the end of the table is bound to
            // analysis01_00_00_96_80_01_255_02, which returns an empty string for any input.
            dictayDecoderMetod.Add("01,00.00.96.80.01.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.81.01.255,02", analysis01_00_00_96_80_01_255_02);

            dictayDecoderMetod.Add("01,00.00.96.83.01.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.83.02.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.83.03.255,02", analysis01_00_00_96_80_01_255_02);

            dictayDecoderMetod.Add("01,00.00.96.84.01.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.84.02.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.84.03.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.84.04.255,02", analysis01_00_00_96_80_01_255_02);

            dictayDecoderMetod.Add("01,00.00.96.85.01.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.85.02.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.85.03.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.85.04.255,02", analysis01_00_00_96_80_01_255_02);

            dictayDecoderMetod.Add("01,00.00.96.86.01.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.86.02.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.86.03.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.86.04.255,02", analysis01_00_00_96_80_01_255_02);

            dictayDecoderMetod.Add("01,00.00.96.87.01.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.87.02.255,02", analysis01_00_00_96_80_01_255_02);
            dictayDecoderMetod.Add("01,00.00.96.87.03.255,02", analysis01_00_00_96_80_01_255_02);

            // Returns the same instance held in the field, so changes made through the return
            // value are visible to metodDecoder.
            return dictayDecoderMetod;
        }
        /// <summary>
        /// Fills the label table used when typeRequest is 1. Its key set is not the same as the
        /// decoder table's: keys ending in ,03 have a label but no decoder. A caller can therefore
        /// get a label together with a null decoder, or a decoder with an empty label.
        /// </summary>
        public override Dictionary<string, string> createdictayNameParameters() {

            dictayNameParameters = new Dictionary<string, string>();

            //"01 00 00 129 02 00 255 01" = Имя класса
            dictayNameParameters.Add("01,00.00.129.02.00.255,01", "Имя класса транспарентного режима");
            //"01 00 00 129 02 00 255 02" = Параметры транспарентного режима 
            dictayNameParameters.Add("01,00.00.129.02.00.255,02", "Параметры транспарентного режима");
            //"01 00 00 42 00 00 255 02" = Изготовитель счетчика
            dictayNameParameters.Add("01,00.00.42.00.00.255,02", "Изготовитель счетчика");
            //"01 00 00 129 01 00 255 02" = Прямая установка времени 
            dictayNameParameters.Add("01,00.00.129.01.00.255,02", "Прямая установка времени");
            //"01 00 00 96 01 00 255 02" = Заводской номер счетчика
            dictayNameParameters.Add("01,00.00.96.01.00.255,02", "Заводской номер счетчика");
            //"01 00 00 96 01 01 255 02" = Тип счетчика
            dictayNameParameters.Add("01,00.00.96.01.01.255,02", "Тип счетчика");
            //"01 00 00 96 01 02 255 02" = Версия метрологического ПО
            dictayNameParameters.Add("01,00.00.96.01.02.255,02", "Версия метрологического ПО");
            //"01 00 00 96 01 03 255 02" = Версия коммуникационного ПО 
            dictayNameParameters.Add("01,00.00.96.01.03.255,02", "Версия коммуникационного ПО");
            //"01 00 00 96 01 04 255 02" = Дата выпуска счетчика 
            dictayNameParameters.Add("01,00.00.96.01.04.255,02", "Дата выпуска счетчика");
            //"01 00 00 96 01 05 255 02" = Серийный номер пульта 
            dictayNameParameters.Add("01,00.00.96.01.05.255,02", "Серийный номер пульта");
            //"01 00 00 96 01 06 255 02" = Версия спецификации СПОДЭС 
            dictayNameParameters.Add("01,00.00.96.01.06.255,02", "Версия спецификации СПОДЭС");
            //"01 01 00 04 02 00 255 02" = Коэффициент трансформации по току 
            dictayNameParameters.Add("01,01.00.04.02.00.255,02", "Коэффициент трансформации по току");
            //"01 01 00 04 03 00 255 02" = Коэффициент трансформации по напряжению 
            dictayNameParameters.Add("01,01.00.04.03.00.255,02", "Коэффициент трансформации по напряжению");
            //"01 00 00 96 01 10 255 02" = Данные точки учета
            dictayNameParameters.Add("01,00.00.96.01.10.255,02", "Данные точки учета");
            //"01 01 00 00 03 03 255 02" = Постоянная счетчика для активной энергии 
            dictayNameParameters.Add("01,01.00.00.03.03.255,02", "Постоянная счетчика для активной энергии");
            //"01 01 00 00 03 04 255 02" = Постоянная счетчика для реактивной энергии 
            dictayNameParameters.Add("01,01.00.00.03.04.255,02", "Постоянная счетчика для реактивной энергии");
            //"01 00 00 96 11 00 255 02" = Код события
            dictayNameParameters.Add("01,00.00.96.11.00.255,02", "Код события");
            //"01 00 00 96 08 10 255 02" = Длительность провала напряжения
            dictayNameParameters.Add("01,00.00.96.08.10.255,02", "Длительность провала напряжения");
            //"01 00 00 96 08 00 255 02" = Время работы счетчика 
            dictayNameParameters.Add("01,00.00.96.08.00.255,02", "Время работы счетчика");
            //"01 00 00 129 00 00 255 01" = Имя класса
            dictayNameParameters.Add("01,00.00.129.00.00.255,01", "Имя класса");
            // The ,02 key of each class-name group carries the protocol label; its decoder is
            // analysis01_00_00_129_00_00_255_02.
            dictayNameParameters.Add("01,00.00.129.00.00.255,02", "Протокол счетчика");
            //"01 00 01 129 00 00 255 01" = Имя класса
            dictayNameParameters.Add("01,00.01.129.00.00.255,01", "Имя класса");
            dictayNameParameters.Add("01,00.01.129.00.00.255,02", "Протокол счетчика");
            //"01 00 02 129 00 00 255 01" = Имя класса
            dictayNameParameters.Add("01,00.02.129.00.00.255,01", "Имя класса");
            dictayNameParameters.Add("01,00.02.129.00.00.255,02", "Протокол счетчика");
            //"01 00 03 129 00 00 255 01" = Имя класса
            dictayNameParameters.Add("01,00.03.129.00.00.255,01", "Имя класса");
            dictayNameParameters.Add("01,00.03.129.00.00.255,02", "Протокол счетчика");
            //"01 00 04 129 00 00 255 01" = Имя класса
            dictayNameParameters.Add("01,00.04.129.00.00.255,01", "Имя класса");
            dictayNameParameters.Add("01,00.04.129.00.00.255,02", "Протокол счетчика");

            //Дата последнего изменения конфигурации
            dictayNameParameters.Add("01,00.00.96.02.01.255,03", "Дата последнего изменения конфигурации");

            //Метка последнего вскрытия корпуса
            dictayNameParameters.Add("01,00.00.96.20.01.255,03", "Метка последнего вскрытия корпуса");
            //Метка времени последнего вскрытия крышки клемников
            dictayNameParameters.Add("01,00.00.96.20.06.255,03", "Метка времени последнего вскрытия крышки клемников");
            //Режим телеметрии
            dictayNameParameters.Add("01,00.00.96.04.02.255,02", "Режим телеметрии");

            //Режим телеметрического выхода
            dictayNameParameters.Add("01,00.00.96.04.03.255,02", "Режим телеметрического выхода");

            //"01,00.00.96.80.01.255,03" = Дата и время последнего события самодиагностики
            dictayNameParameters.Add("01,00.00.96.80.01.255,03", "Дата и время последнего события самодиагностики");
            //"01,00.00.96.81.01.255,03" = Дата и время последнего нарушения чередования фаз
            dictayNameParameters.Add("01,00.00.96.81.01.255,03", "Дата и время последнего нарушения чередования фаз");
            //"01,00.00.96.83.01.255,03" = Дата и время последнего выхода U1 за мин. ПДЗ
            dictayNameParameters.Add("01,00.00.96.83.01.255,03", "Дата и время последнего выхода U1 за мин. ПДЗ");
            //"01,00.00.96.83.02.255,03" = Дата и время последнего выхода U1 за мин. HДЗ
            dictayNameParameters.Add("01,00.00.96.83.02.255,03", "Дата и время последнего выхода U1 за мин. HДЗ");
            //"01,00.00.96.83.03.255,03" = Дата и время последнего выхода U1 за макс. HДЗ
            dictayNameParameters.Add("01,00.00.96.83.03.255,03", "Дата и время последнего выхода U1 за макс. HДЗ");
            //"01,00.00.96.83.04.255,03" = Дата и время последнего выхода U1 за макс. ПДЗ
            dictayNameParameters.Add("01,00.00.96.83.04.255,03", "Дата и время последнего выхода U1 за макс. ПДЗ");
            //"01,00.00.96.84.01.255,03" = Дата и время последнего выхода U2 за  макс. ПДЗ
            dictayNameParameters.Add("01,00.00.96.84.01.255,03", "Дата и время последнего выхода U2 за макс. ПДЗ");
            //"01,00.00.96.84.02.255,03" = Дата и время последнего выхода U2 за  мин. HДЗ
            dictayNameParameters.Add("01,00.00.96.84.02.255,03", "Дата и время последнего выхода U2 за мин. HДЗ");
            //"01,00.00.96.84.03.255,03" = Дата и время последнего выхода U2 за  макс. HДЗ
            dictayNameParameters.Add("01,00.00.96.84.03.255,03", "Дата и время последнего выхода U2 за макс. HДЗ");
            //"01,00.00.96.84.04.255,03" = Дата и время последнего выхода U2 за  макс. ПДЗ
            dictayNameParameters.Add("01,00.00.96.84.04.255,03", "Дата и время последнего выхода U2 за макс. ПДЗ");
            //"01,00.00.96.85.01.255,03" = Дата и время последнего выхода U3 за мин. ПДЗ 
            dictayNameParameters.Add("01,00.00.96.85.01.255,03", "Дата и время последнего выхода U3 за мин. ПДЗ");
            //"01,00.00.96.85.02.255,03" = Дата и время последнего выхода U3 за  мин. HДЗ  
            dictayNameParameters.Add("01,00.00.96.85.02.255,03", "Дата и время последнего выхода U3 за мин. HДЗ");
            //"01,00.00.96.85.03.255,03" = Дата и время последнего выхода U3за  макс.HДЗ  
            dictayNameParameters.Add("01,00.00.96.85.03.255,03", "Дата и время последнего выхода U3за макс.HДЗ");
            //"01,00.00.96.85.04.255,03" = Дата и время последнего выхода U3 за  макс. ПДЗ 
            dictayNameParameters.Add("01,00.00.96.85.04.255,03", "Дата и время последнего выхода U3 за макс. ПДЗ");
            //"01,00.00.96.86.01.255,03" = Дата и время последнего выхода частоты сети за мин.ПДЗ
            dictayNameParameters.Add("01,00.00.96.86.01.255,03", "Дата и время последнего выхода частоты сети за мин.ПДЗ");
            //"01,00.00.96.86.02.255,03" = Дата и время последнего выхода частоты сети за мин.HДЗ
            dictayNameParameters.Add("01,00.00.96.86.02.255,03", "Дата и время последнего выхода частоты сети за мин.HДЗ");
            //"01,00.00.96.86.03.255,03" = Дата и время последнего выхода частоты сети за макс.HДЗ
            dictayNameParameters.Add("01,00.00.96.86.03.255,03", "Дата и время последнего выхода частоты сети за макс.HДЗ");
            //"01,00.00.96.86.04.255,03" = Дата и время последнего выхода частоты сети за макс.ПДЗ
            dictayNameParameters.Add("01,00.00.96.86.04.255,03", "Дата и время последнего выхода частоты сети за макс.ПДЗ");
            //"01,00.00.96.87.01.255,03" = Дата и время последнего события провалов, прерываний перенапряжений U1
            dictayNameParameters.Add("01,00.00.96.87.01.255,03", "Дата и время последнего события провалов, прерываний перенапряжений U1");
            //"01,00.00.96.87.02.255,03" = Дата и время последнего события провалов, прерываний перенапряжений U2
            dictayNameParameters.Add("01,00.00.96.87.02.255,03", "Дата и время последнего события провалов, прерываний перенапряжений U2");
            //"01,00.00.96.87.03.255,03" = Дата и время последнего события провалов, прерываний перенапряжений U3
            dictayNameParameters.Add("01,00.00.96.87.03.255,03", "Дата и время последнего события провалов, прерываний перенапряжений U3");
            // As in createDictayDecoderMetod, the returned instance is the field itself.
            return dictayNameParameters;
        }
        /// <summary>
        /// Creates an empty delegate table, so metodDecoder with typeRequest 0 returns null until
        /// entries are added through the public field.
        /// </summary>
        public override Dictionary<string, dgDecoderMetod> createDictayDecoderMetodToMetod() {
            dictayDecoderMetodToMetod = new Dictionary<string, dgDecoderMetod>();  
            return dictayDecoderMetodToMetod;
        }
        /// <summary>
        /// Creates an empty label table, so typeRequest 0 label lookups return string.Empty until
        /// entries are added.
        /// </summary>
        public override Dictionary<string, string> createdictayNameParametersToMetod() {
            dictayNameParametersToMetod = new Dictionary<string, string>();
            
            return dictayNameParametersToMetod;
        }
        /// <summary>
        /// Returns the raw payload hex text that follows BasicClass.titleNormalAnswer, without
        /// converting it. The two characters six past the start of the title must give a zero first
        /// byte; otherwise "ERROR RESPONSE" is returned.
        /// </summary>
        public string analysis01_00_00_96_01_00_255_02(string answer) {
            // Spaces are removed so that offsets count hex characters only. This runs before the
            // try, so a null answer throws NullReferenceException to the caller.
            answer = answer.Replace(" ", "");
            try {
                // IndexOf returns -1 when there is no match; the <= 0 test also rejects a marker
                // at index 0, and the same test is applied to the title below.
                if (answer.IndexOf("E6E700") <= 0) {
                    return "NOT FOUND  E6E700";
                }
                int answerLength = answer.Length;
                int startPozition = 0;


                startPozition = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (startPozition <= 0) {
                    return "NOT FOUND title response";
                }
                if (BasicClass.str_To_Byte(answer.Substring(startPozition + 6, 2))[0] != 0)
                {
                    return "ERROR RESPONSE";
                }
                string answerName = string.Empty;
                // The payload runs from eight characters past the title start up to the last six
                // characters, which are left out. For a 40-character answer with the title at 10,
                // the length is 40 - 6 - 10 - 8 = 16, the substring is [18, 34), and characters 34
                // to 39 are dropped.
                int lenghtAnswer = answerLength - 6 - startPozition - 8;
                // A zero, negative or odd length means no whole bytes remain, so decoding stops
                // with an error text.
                if (lenghtAnswer > 0 && lenghtAnswer % 2 == 0)
                {
                    answerName = answer.Substring(startPozition + 8, answerLength - 6 - startPozition - 8);
                }
                else
                {
                    return "ERROR DECODING  NOT FOUND ANSWER";
                }
                return answerName;
            }
            catch (SystemException ex) {
                // Substring and parsing errors, such as ArgumentOutOfRangeException on a short
                // answer, come back as text starting with "ERROR DECODING : " instead of
                // propagating. Callers must check the returned string for this prefix and the
                // other error texts.
                return "ERROR DECODING : " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }
        }

        /// <summary>
        /// Uses the same framing and checks as analysis01_00_00_96_01_00_255_02, then drops the
        /// first four hex characters of the payload and converts the rest to text with
        /// BasicClass.strByteToAsciiString.
        /// </summary>
        public string analysis01_00_00_96_01_02_255_02(string answer) {
            answer = answer.Replace(" ", "");
            try {
                if (answer.IndexOf("E6E700") <= 0)
                {
                    return "NOT FOUND  E6E700";
                }
                int answerLength = answer.Length;

                int startPozition = 0;

                startPozition = answer.IndexOf(BasicClass.titleNormalAnswer);
                if (startPozition <= 0)
                {
                    return "NOT FOUND title response";
                }
                if (BasicClass.str_To_Byte(answer.Substring(startPozition + 6, 2))[0] != 0)
                {
                    return "ERROR RESPONSE";
                }
                string answerName = string.Empty;
                int lenghtAnswer = answerLength - 6 - startPozition - 8;
                if (lenghtAnswer > 0 && lenghtAnswer % 2 == 0)
                {
                    answerName = answer.Substring(startPozition + 8, answerLength - 6 - startPozition - 8);
                }
                else
                {
                    return "ERROR DECODING  NOT FOUND ANSWER";
                }
                // Skips the first two bytes of the payload. A four-character payload leaves an
                // empty string to convert; a two-character payload makes Substring throw, and the
                // catch returns the error text.
                answerName = answerName.Substring(4, answerName.Length - 4);
                return BasicClass.strByteToAsciiString(answerName);
            }
            catch (SystemException ex) {
                return "ERROR DECODING : " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }
        }
        /// <summary>
        /// Returns the eight hex characters that follow a "06" byte, which must sit eight
        /// characters after the end of the "E6E700" marker. If that byte is anything else, the
        /// method returns an empty string.
        /// </summary>
        public string analysis01_00_00_96_01_05_255_02(string answer) {
            Int32 startPosition = 0;
            answer = answer.Replace(" ", "");
            try {
                startPosition = answer.IndexOf("E6E700");
                if (startPosition <= 0)
                {
                    return "NOT FOUND  E6E700";
                }
                // Keeps only the text after the marker, so all later offsets are relative to it.
                answer = answer.Substring(startPosition + 6, answer.Length - startPosition - 6);

                int answerLength = 0;
                answerLength = answer.Length;
                // The eight characters after the marker are skipped without being checked. The
                // remainder must then be longer than ten characters so it can hold the "06" byte
                // and its eight-character value.
                if (answerLength <= 8)
                {
                    return "NOT FOUND title response";
                }
                answer = answer.Substring(8, answerLength - 8);

                answerLength = answer.Length;
                if (answerLength <= 10)
                {
                    return "NOT FOUND AnswerResult";
                }

                // Example: a remainder of "060001E240AB" starts with "06", so "0001E240" is
                // returned.
                if (answer.Substring(0, 2) == "06")
                {
                    return answer.Substring(2, 8);
                }
                return string.Empty;
            }
            catch (SystemException ex) {
                return "ERROR DECODING : " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }

        }
        /// <summary>
        /// Reads a one-byte code that follows "C401C100" when it is tagged "16". Code "00" maps to
        /// the first fixed name and "01" to the second; any other tag or code returns an empty
        /// string.
        /// </summary>
        public static string analysis01_00_00_129_00_00_255_02(string answer) {            
            string result = string.Empty;

            Int32 startPosition = 0;
            answer = answer.Replace(" ", "");
            try {
                startPosition = answer.IndexOf("E6E700");
                if (startPosition <= 0)
                {
                    return "NOT FOUND  E6E700";
                }
                answer = answer.Substring(startPosition + 6, answer.Length - startPosition - 6);

                int answerLength = 0;

                answerLength = answer.Length;
                Int32 startPozition = 0;

                // A match at index 0 is accepted here, unlike the title check in the 96_01
                // decoders, because the text before the marker has already been cut away.
                startPozition = answer.IndexOf("C401C100");
                if (startPozition < 0)
                {
                    return "NOT FOUND title response";
                }
                // Keeps everything after the eight-character header, so the tag sits at offset 0
                // and the code at offset 2.
                answer = answer.Substring(startPozition + 8, answerLength - startPozition - 8);
                // At least eight characters must remain, even though only the first four are read.
                if (answer.Length >= 8) {
                    if (answer.Substring(0, 2) == "16") {
                        String answerInt = answer.Substring(2, 2);
                        if (answerInt == "00")
                        {
                            result = "Меркурий";
                        }
                        if (answerInt == "01")
                        {
                            result = "СПОДЭС";
                        }
                    }

                }
                else
                {
                    return "ERROR DECODING  NOT FOUND ANSWER";
                }
                return result;
            }
            catch (SystemException ex) {
                return "ERROR DECODING : " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }
        }

        /// <summary>
        /// Returns the twelve hex characters (six bytes) that follow the header "C401C100" and the
        /// pairs "09" and "06"; anything else gives the not-found error text.
        /// </summary>
        public static string analysis01_00_00_129_00_00_255_01(string answer) {
            string result = string.Empty;
            Int32 startPosition = 0;
            answer = answer.Replace(" ", "");
            try {
                startPosition = answer.IndexOf("E6E700");
                if (startPosition <= 0)
                {
                    return "NOT FOUND  E6E700";
                }
                answer = answer.Substring(startPosition + 6, answer.Length - startPosition - 6);

                int answerLength = 0;

                answerLength = answer.Length;
                Int32 startPozition = 0;

                startPozition = answer.IndexOf("C401C100");
                if (startPozition < 0)
                {
                    return "NOT FOUND title response";
                }
                answer = answer.Substring(startPozition + 8, answerLength - startPozition - 8);
                // If fewer than sixteen characters remain after the header, the Substring calls
                // throw and the catch turns that into the error text.
                if (answer.Substring(0, 2) == "09" && answer.Substring(2, 2) == "06") {
                    // Example: a remainder of "0906" + "0102030405FF" yields "0102030405FF".
                    result = answer.Substring(4, 12);
                }
                else {
                    return "ERROR DECODING  NOT FOUND ANSWER";
                }
                return result;
            }
            catch (SystemException ex) {
                return "ERROR DECODING : " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }
        }
        /// <summary>
        /// Decodes the manufacturer string.
        /// </summary>
        public static string analysis01_00_00_42_00_00_255_02(string answer) {
            // Takes twenty characters that follow the "09" tag and the pair after it, and returns
            // them as converted by BasicClass.sumbolString.
            string result = string.Empty;
            Int32 startPosition = 0;
            answer = answer.Replace(" ", "");
            try
            {
                startPosition = answer.IndexOf("E6E700");
                if (startPosition <= 0)
                {
                    return "NOT FOUND  E6E700";
                }
                answer = answer.Substring(startPosition + 6, answer.Length - startPosition - 6);

                int answerLength = 0;

                answerLength = answer.Length;
                Int32 startPozition = 0;

                startPozition = answer.IndexOf("C401C100");
                if (startPozition < 0)
                {
                    return "NOT FOUND title response";
                }
                // The length argument drops six trailing characters. With the header at 0 and 40
                // characters after the marker, the kept slice is 40 - 0 - 8 - 6 = 26 characters.
                answer = answer.Substring(startPozition + 8, answerLength - startPozition - 8 - 6);
                if (answer.Substring(0, 2) == "09") {
                    // The slice is a fixed twenty characters starting after the tag and the pair
                    // that follows it. The kept text must be at least 24 characters long, or
                    // Substring throws into the catch.
                    result = answer.Substring(4, 20);
                    BasicClass.HexToInt(answer.Substring(2, 2));
                    result = BasicClass.sumbolString(result);
                }
                else {
                    return "ERROR DECODING  NOT FOUND ANSWER";
                }
                return result;

            }
            catch (SystemException ex) {
                return "ERROR DECODING : " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }


        }
        /// <summary>
        /// Returns an empty string for every input, so every key bound to it in
        /// createDictayDecoderMetod decodes to empty.
        /// </summary>
        public static string analysis01_00_00_96_80_01_255_02(string answer) {
            return string.Empty;
        }
        /// <summary>
        /// Returns the first four hex characters that follow, after the marker, six skipped
        /// characters, a "00" byte and a "12" byte. If either byte differs, it returns an empty
        /// string; fewer than four remaining characters give the not-found error text. Example:
        /// "xxxxxx" + "00" + "12" + "ABCD" after the marker returns "ABCD".
        /// </summary>
        public static string analysis01_00_00_129_01_00_255_02(string answer) {
            string result = string.Empty;
            Int32 startPosition = 0;
            answer = answer.Replace(" ", "");
            try {
                startPosition = answer.IndexOf("E6E700");
                if (startPosition <= 0)
                {
                    return "NOT FOUND  E6E700";
                }
                answer = answer.Substring(startPosition + 6, answer.Length - startPosition - 6);

                // The six characters after the marker are skipped without being checked.
                answer = answer.Substring(6, answer.Length - 6);

                if (answer.Substring(0, 2) != "00")
                {
                    return result;
                }
                answer = answer.Substring(2, answer.Length - 2);
                if (answer.Substring(0, 2) != "12")
                {
                    return result;
                }
                answer = answer.Substring(2, answer.Length - 2);


                int answerLength = 0;

                answerLength = answer.Length;

                if (answerLength >= 4) {
                    result = answer.Substring(0, 4);
                }
                else {
                    return "ERROR DECODING  NOT FOUND ANSWER";
                }
                return result;
            }
            catch (SystemException ex) {
                return "ERROR DECODING : " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }
        }

        /// <summary>
        /// Uses the same slicing as analysis01_00_00_42_00_00_255_02, but requires the tag "0A" and
        /// takes sixteen characters after the tag and the pair that follows it. At least twenty
        /// characters must therefore remain once the six trailing ones are dropped.
        /// </summary>
        public static string analysis01_00_00_42_00_00_255_02XX(string answer) {
            string result = string.Empty;
            Int32 startPosition = 0;
            answer = answer.Replace(" ", "");
            try {
                startPosition = answer.IndexOf("E6E700");
                if (startPosition <= 0)
                {
                    return "NOT FOUND  E6E700";
                }
                answer = answer.Substring(startPosition + 6, answer.Length - startPosition - 6);

                int answerLength = 0;

                answerLength = answer.Length;
                Int32 startPozition = 0;

                startPozition = answer.IndexOf("C401C100");
                if (startPozition < 0)
                {
                    return "NOT FOUND title response";
                }
                answer = answer.Substring(startPozition + 8, answerLength - startPozition - 8 - 6);
                if (answer.Substring(0, 2) == "0A") {
                    result = answer.Substring(4, 16);
                    BasicClass.HexToInt(answer.Substring(2, 2));
                    result = BasicClass.sumbolString(result);
                }
                else {
                    return "ERROR DECODING  NOT FOUND ANSWER";
                }
                return result;
            }
            catch (SystemException ex) {
                return "ERROR DECODING : " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }
        }

        /// <summary>
        /// Returns the hex text that follows the header "C401C100" and a leading "0203", without
        /// the last six characters of the answer. Any other four leading characters give the
        /// not-found error text.
        /// </summary>
        public static string analysis01_00_00_129_02_00_255_02(string answer) {
            string result = string.Empty;
            Int32 startPosition = 0;
            answer = answer.Replace(" ", "");
            try {
                startPosition = answer.IndexOf("E6E700");
                if (startPosition <= 0)
                {
                    return "NOT FOUND  E6E700";
                }
                answer = answer.Substring(startPosition + 6, answer.Length - startPosition - 6);

                int answerLength = 0;

                answerLength = answer.Length;
                Int32 startPozition = 0;

                startPozition = answer.IndexOf("C401C100");
                if (startPozition < 0)
                {
                    return "NOT FOUND title response";
                }
                // Keeps the text between the eight-character header and the last six characters.
                // If fewer than four characters remain, or the computed length is negative,
                // Substring throws and the catch returns the error text.
                answer = answer.Substring(startPozition + 8, answerLength - startPozition - 8 - 6);
                if (answer.Substring(0, 4) == "0203") {
                    // Example: a kept slice of "0203" + "A1B2" returns "A1B2".
                    result = answer.Substring(4, answer.Length - 4);
                }
                else {
                    return "ERROR DECODING  NOT FOUND ANSWER";
                }
                return result;
            }
            catch (SystemException ex) {
                return "ERROR DECODING : " + ex.Message + " " + ex.Source + " " + ex.StackTrace.ToString();
            }
        }

    }
}
