/*
 * Supplies fixed request lists for meter objects. Each entry is a string of three comma-separated
 * fields: a two-digit class number, a six-group dotted OBIS code and a two-digit attribute index.
 * Every method builds a new list on each call, so a caller can change its copy without affecting
 * later calls. Some methods splice a caller's code into the middle field, and listCommandJourna
 * picks one of the journal list methods by code and returns it wrapped in a delegate. Many lists
 * come in pairs in which the second list adds attribute 03 as its last entry.
 */
using System;
using System.Collections.Generic;
using DefinitionLibrary;


namespace DecoderLibrary{
    /// <summary>
    /// Every member is static, and nothing here keeps state between calls.
    /// </summary>
    public class ClassDataString{

        /// <summary>
        /// Two entries for the same code, differing only in attribute index, 01 then 02.
        /// </summary>
        static public List<String> tableSpecialDate()
        {
            List<String> x = new List<string>() { "11,00.00.11.00.00.255,01",
                                                  "11,00.00.11.00.00.255,02", 
                                                 };
            return x;
        }
       
        /// <summary>
        /// Attributes 01 to 05 of one class 20 object. The passive list below starts with the same
        /// attribute 01 and then uses 06 to 09, so the active and passive reads differ only after
        /// the first entry.
        /// </summary>
        static public List<String> ReadActivCalendar()
        {
            List<String> x = new List<string>() { "20,00.00.13.00.00.255,01",
                                                  "20,00.00.13.00.00.255,02",
                                                  "20,00.00.13.00.00.255,03",
                                                  "20,00.00.13.00.00.255,04",
                                                  "20,00.00.13.00.00.255,05"
                                                 };
            return x;
        }
        /// <summary>
        /// Attribute 01 is shared with the active list, so a caller that reads both gets that value
        /// twice.
        /// </summary>
        static public List<String> ReadPassivCalendar()
        {
            List<String> x = new List<string>() { "20,00.00.13.00.00.255,01",
                                                  "20,00.00.13.00.00.255,06", 
                                                  "20,00.00.13.00.00.255,07", 
                                                  "20,00.00.13.00.00.255,08",
                                                  "20,00.00.13.00.00.255,09" 
                                                 };
            return x;
        }
        /// <summary>
        /// The season, week and day lists are two-entry slices of the passive set (06-09) and the
        /// active set (02-05). Each pairs the first attribute of its set with the second, third or
        /// fourth. Example: passive season is 06 and 07, and active day is 02 and 05.
        /// </summary>
        static public List<String> ReadPassivSeasonCalendar()
        {
            List<String> x = new List<string>() { 
                                                  "20,00.00.13.00.00.255,06", 
                                                  "20,00.00.13.00.00.255,07" 
                                               };
            return x;
        }
        /// <summary>
        /// Active season slice: attributes 02 and 03, with no 01.
        /// </summary>
        static public List<String> ReadActivSeasonCalendar()
        {
            List<String> x = new List<string>() { 
                                                  "20,00.00.13.00.00.255,02",
                                                  "20,00.00.13.00.00.255,03" 
                                               };
            return x;
        }
        /// <summary>
        /// Active week slice: attributes 02 and 04.
        /// </summary>
        static public List<String> ReadActivWeekCalendar()
        {
            List<String> x = new List<string>() { 
                                                  "20,00.00.13.00.00.255,02",
                                                  "20,00.00.13.00.00.255,04"
                                               };
            return x;
        }
        /// <summary>
        /// Passive week slice: attributes 06 and 08.
        /// </summary>
        static public List<String> ReadPassivWeekCalendar()
        {
            List<String> x = new List<string>() { 
                                                  "20,00.00.13.00.00.255,06", 
                                                  "20,00.00.13.00.00.255,08"
                                               };
            return x;
        }
        /// <summary>
        /// Active day slice: attributes 02 and 05.
        /// </summary>
        static public List<String> ReadActivDayCalendar()
        {
            List<String> x = new List<string>() { 
                                                  "20,00.00.13.00.00.255,02",
                                                  "20,00.00.13.00.00.255,05"
                                               };
            return x;
        }
        /// <summary>
        /// Passive day slice: attributes 06 and 09.
        /// </summary>
        static public List<String> ReadPassivDayCalendar()
        {
            List<String> x = new List<string>() { 
                                                  "20,00.00.13.00.00.255,06",
                                                  "20,00.00.13.00.00.255,09"
                                               };
            return x;
        }
        /// <summary>
        /// Attribute 10 appears only here and in ReadActivationTimeCalendar. Here it follows
        /// attribute 01.
        /// </summary>
        static public List<String> ReadActivPassivCalendar()
        {
            List<String> x = new List<string>() { 
                                                  "20,00.00.13.00.00.255,01",
                                                  "20,00.00.13.00.00.255,10"
                                               };
            return x;
        }
        /// <summary>
        /// Four attribute indices of one class 70 object, in ascending order from 01 to 04.
        /// </summary>
        static public List<String> ReadManualBreacker()
        {
            List<String> x = new List<string>() { 
                                                  "70,00.00.96.03.10.255,01",//бит выключателя без тела ответа
                                                  "70,00.00.96.03.10.255,02",//бит выключателя клапан со статусом контроля нагрузки, прошивка выключателя > 3.Х
                                                  "70,00.00.96.03.10.255,03",//бит выключателя без тела ответа в Как поставлен реле откл не закрывает
                                                  "70,00.00.96.03.10.255,04"//бит выключателя – электронный вкл/откл (без тела ответау)               
                                               };
            return x;
        }
        /// <summary>
        /// Single-entry list holding only attribute 10 of the calendar object.
        /// </summary>
        static public List<String> ReadActivationTimeCalendar()
        {
            List<String> x = new List<string>() { "20,00.00.13.00.00.255,10"
                                                 };
            return x;
        }
        /// <summary>
        /// Only attribute 01, which is also the first entry of ReadActivCalendar and
        /// ReadPassivCalendar.
        /// </summary>
        static public List<String> SetActivationCalendar()
        {
            List<String> x = new List<string>() { "20,00.00.13.00.00.255,01",
                                                  //Объект активного тарифного календаря 
                                                 };
            return x;
        }

        /// <summary>
        /// Builds eleven entries: class 23 attributes 01-09 of obisKod, then two class 01 entries
        /// for a second code chosen from obisKod. Only the five listed codes have a match. Example:
        /// "00.02.22.00.00.255" gives "00.02.129.00.00.255", so the tenth entry is
        /// "01,00.02.129.00.00.255,01". Any other code leaves x empty, and the last two entries
        /// become "01,,01" and "01,,02". A null obisKod joins as an empty field, giving "23,,01"
        /// and so on.
        /// </summary>
        static public List<String> ReadHDLCParametrs(String obisKod)
        {
            String x = String.Empty;

            // The checks do not stop early, but since the five codes differ, at most one of them
            // can match.
            if (obisKod=="00.00.22.00.00.255") x = "00.00.129.00.00.255";
            if (obisKod == "00.01.22.00.00.255") x = "00.01.129.00.00.255";
            if (obisKod == "00.02.22.00.00.255") x = "00.02.129.00.00.255";
            if (obisKod == "00.03.22.00.00.255") x = "00.03.129.00.00.255";
            if (obisKod == "00.04.22.00.00.255") x = "00.04.129.00.00.255";
            // The first nine entries follow obisKod exactly; only the last two depend on the
            // lookup above.
            List<String> xList = new List<string>() { "23," + obisKod + ",01", // Размер передаваемого поля
                                                      "23,"+obisKod+",02", // Размер принимаемого поля
                                                      "23,"+obisKod+",03", // Номер входного интерфейса = 0
                                                      "23,"+obisKod+",04", // Окончание передачи группы исходящих фреймов, разрешено
                                                      "23,"+obisKod+",05", // Окончание приема группы исходящих фреймов, разрешено
                                                      "23,"+obisKod+",06", // Тайм аут АРСP
                                                      "23,"+obisKod+",07", // SSAP
                                                      "23,"+obisKod+",08", // DSAP
                                                      "23,"+obisKod+",09", // Параметры Data-Link-Layer
                                                      "01,"+x+",01", //Номер входного порта
                                                      "01,"+x+",02",//Номер выходного порта
                                                    };
             return xList;
        }

        /// <summary>
        /// Class 08 attributes 02-09 of one code, then a ninth entry that belongs to a different
        /// class 01 object.
        /// </summary>
        static public List<String> dateTimeCounter(){
            List<String> x = new List<string>() { "08,00.00.01.00.00.255,02", // Дата и время
                                                  "08,00.00.01.00.00.255,03", // Время счетчика в формате ASCII
                                                  "08,00.00.01.00.00.255,04", // Коэффициент коррекции времени
                                                  "08,00.00.01.00.00.255,05", // Синхронизация по времени)),
                                                  "08,00.00.01.00.00.255,06", // Дата счетчика в формате HEX
                                                  "08,00.00.01.00.00.255,07", // Время счетчика в формате ASCII
                                                  "08,00.00.01.00.00.255,08", // Коэффициент коррекции времени
                                                  "08,00.00.01.00.00.255,09", // Синхронизация по времени)),
                                                  "01,00.00.129.01.00.255,02"
                                               };
            return x;
        }


        /// <summary>
        /// Attribute 02 of two class 01 objects whose codes differ only in the fifth group.
        /// </summary>
        static public List<String> modeTelemetry(){
            List<String> x = new List<string>() { "01,00.00.96.04.02.255,02",
                                                  "01,00.00.96.04.03.255,02"
                                               };
            return x;
        }


        //Список паспортных данных счетчика
        static public List<String> passportDataCounter()
        {
            // Twenty-nine entries. For the first five class 03 codes attribute 03 comes before 02,
            // and for the last two codes 02 comes before 03. Results follow this list's order.
            List<String> x = new List<string>() { 
               // -----------------------------------------------------------------Паспорт               
                "01,00.00.96.01.00.255,02",//Серийный номер
                "01,00.00.96.01.01.255,02", //Заводской номер контроллера
                "01,00.00.96.01.02.255,02", // Базовый тип счетчика
                "01,00.00.96.01.03.255,02", // Версия встроенного ПО
                "01,00.00.96.01.04.255,02", // Контрольная сумма встроенного ПО
                "01,00.00.96.01.05.255,02", // Регистрационный номер типа счетчика 
                "01,00.00.96.01.06.255,02", // Класс точности измерений
                "01,00.00.96.01.10.255,02", // Условное наименование счетчика
                "03,01.00.00.06.00.255,03", //Максимальное количество значащих цифр для активной электрической энергии
                "03,01.00.00.06.00.255,02", //Максимальное количество цифр для отображения активной электрической энергии
                "03,01.00.00.06.01.255,03", //Максимальное количество значащих цифр для реактивной электрической энергии
                "03,01.00.00.06.01.255,02", //Максимальное количество цифр для отображения реактивной электрической энергии
                "03,01.00.00.06.02.255,03", //Максимальное количество значащих цифр для активной + электрической энергии
                "03,01.00.00.06.02.255,02", //Максимальное количество цифр для отображения активной + электрической энергии
                "03,01.00.00.06.03.255,03",// Максимальное количество значащих цифр для реактивной активной - электрической энергии
                "03,01.00.00.06.03.255,02", //Максимальное количество цифр для отображения реактивной активной - электрической энергии
                "03,01.00.00.06.04.255,03", //Максимальное количество значащих цифр для энергии в направлении обратной активности
                "03,01.00.00.06.04.255,02", //Максимальное количество цифр для отображения энергии в направлении обратной активности
                "03,01.00.00.03.03.255,02", //Энергия в направлении активной прямой, по тарифам
                "03,01.00.00.03.03.255,03", //Отображение энергии в направлении активной прямой, по тарифам
                "03,01.00.00.03.04.255,02", // Реактивная энергия в обратной активности, по тарифам
                "03,01.00.00.03.04.255,03", // Отображение реактивной энергии в обратной активности, по тарифам
                "07,00.00.94.07.01.255,04", //Максимальный интервал синхронности              
                "07,00.00.94.07.01.255,05", //Минимальный интервал синхронности   
                "07,00.00.94.07.01.255,06", //Время восстановления счетчика, мин
                "07,00.00.94.07.01.255,07", //Время закрытия сессии
                "07,00.00.94.07.01.255,08", //Residual interrupt time in min
                "01,00.00.129.00.00.255,02", // Параметры ЛСN-2
                "01,00.00.42.00.00.255,02" //Имя устройства
                                               };
            return x;
        }


       /// <summary>
       /// Class 07 attributes 04, 07 and 08 for obisKod. The entries match paramProfileA478Atr for
       /// the same code. A null obisKod gives "07,,04" and so on.
       /// </summary>
       static public List<String> paramProfileA47tr(String obisKod){

           List<String> x = new List<string>(){ 
                "07,"+obisKod+",04", // Профиль нагрузки, атрибуты объекта
                "07,"+obisKod+",07", // Размер памяти профиля нагрузки
                "07,"+obisKod+",08" // Емкость памяти профиля нагрузки
           };
           return x;
       }
       /// <summary>
       /// Returns the same three entries as paramProfileA47tr for any obisKod.
       /// </summary>
       static public List<String> paramProfileA478Atr(String obisKod)
       {

           List<String> x = new List<string>(){ 
                "07,"+obisKod+",04", // Профиль нагрузки, атрибуты объекта
                "07,"+obisKod+",07", // Размер памяти профиля нагрузки
                "07,"+obisKod+",08" // Емкость памяти профиля нагрузки
           };
           return x;
       }


       /// <summary>
       /// Always returns an empty list, so a caller looping over it makes no reads.
       /// </summary>
       static public List<String> parametersDayProfile()
       {

           List<String> x = new List<string>();
           
           return x;
       }

       /// <summary>
       /// Seven class 07 entries: attribute 01, then 04-08, then 03 last. They are identical to
       /// those of paramProfileLoad() with no argument.
       /// </summary>
       static public List<String> paramProfileLoadSelectRecord(){
            List<String> x = new List<string>() { "07,01.00.99.01.00.255,01",
                                                  "07,01.00.99.01.00.255,04", 
                                                  "07,01.00.99.01.00.255,05",
                                                  "07,01.00.99.01.00.255,06",
                                                  "07,01.00.99.01.00.255,07",
                                                  "07,01.00.99.01.00.255,08",
                                                  "07,01.00.99.01.00.255,03"
                                                };
            return x;
        }
        /// <summary>
        /// Same seven-attribute pattern as paramProfileLoad1, for a code that differs in the fourth
        /// group, 03 instead of 02.
        /// </summary>
        static public List<String> paramProfileLoad2(){
            List<String> x = new List<string>() { "07,01.00.99.03.00.255,01",
                                                  "07,01.00.99.03.00.255,04", 
                                                  "07,01.00.99.03.00.255,05",
                                                  "07,01.00.99.03.00.255,06",
                                                  "07,01.00.99.03.00.255,07",
                                                  "07,01.00.99.03.00.255,08",
                                                  "07,01.00.99.03.00.255,03"
                                                };
            return x;
        }
        /// <summary>
        /// Same seven-attribute pattern as paramProfileLoadSelectRecord, for a code whose fourth
        /// group is 02 instead of 01.
        /// </summary>
        static public List<String> paramProfileLoad1(){
            List<String> x = new List<string>() { "07,01.00.99.02.00.255,01",
                                                  "07,01.00.99.02.00.255,04", 
                                                  "07,01.00.99.02.00.255,05",
                                                  "07,01.00.99.02.00.255,06",
                                                  "07,01.00.99.02.00.255,07",
                                                  "07,01.00.99.02.00.255,08",
                                                  "07,01.00.99.02.00.255,03"
                                                };
            return x;
        }


        /// <summary>
        /// Same entries in the same order as paramProfileLoadSelectRecord.
        /// </summary>
        static public List<String> paramProfileLoad()
        {
            List<String> x = new List<string>() { "07,01.00.99.01.00.255,01",
                                                  "07,01.00.99.01.00.255,04", 
                                                  "07,01.00.99.01.00.255,05",
                                                  "07,01.00.99.01.00.255,06",
                                                  "07,01.00.99.01.00.255,07",
                                                  "07,01.00.99.01.00.255,08",
                                                  "07,01.00.99.01.00.255,03"
                                                };
            return x;
        }

        /// <summary>
        /// Six entries for obisKod: attributes 01 and 04-08, without 03, unlike the fixed
        /// seven-entry lists. Example: "01.00.99.01.00.255" gives the first six entries of
        /// paramProfileLoad().
        /// </summary>
        static public List<String> paramProfileLoad(String obisKod)
        {
            List<String> x = new List<string>() { "07,"+obisKod+",01",
                                                  "07,"+obisKod+",04", 
                                                  "07,"+obisKod+",05",
                                                  "07,"+obisKod+",06",
                                                  "07,"+obisKod+",07",
                                                  "07,"+obisKod+",08"
                                                  };
            return x;
        }

       
        /// <summary>
        /// One entry, attribute 02 of a class 07 object.
        /// </summary>
        static public List<String> profilLoadScale(){
            List<String> x = new List<string>() { 
                                                  "07,01.00.94.07.04.255,02"
                                                };
            return x;
        }


        /// <summary>
        /// Daily and monthly lists follow the seven-entry load-profile pattern with attribute 03
        /// last. Their codes differ only in the fourth group, 02 for daily and 01 for monthly.
        /// </summary>
        static public List<String> paramDailyProfile()
        {
            List<String> x = new List<string>() {"07,01.00.98.02.00.255,01", "07,01.00.98.02.00.255,04",
                                                 "07,01.00.98.02.00.255,05", "07,01.00.98.02.00.255,06",
                                                 "07,01.00.98.02.00.255,07", "07,01.00.98.02.00.255,08",
                                                 "07,01.00.98.02.00.255,03" //Суточные данные
                                                };
            return x;
        }

        /// <summary>
        /// Monthly counterpart of paramDailyProfile, in the same attribute order.
        /// </summary>
        static public List<String> paramMonthProfile()
        {
            List<String> x = new List<string>() {"07,01.00.98.01.00.255,01",//Месячные данные
                                                 "07,01.00.98.01.00.255,04",
                                                 "07,01.00.98.01.00.255,05",
                                                 "07,01.00.98.01.00.255,06",
                                                 "07,01.00.98.01.00.255,07",
                                                 "07,01.00.98.01.00.255,08",
                                                 "07,01.00.98.01.00.255,03"
                                                };
            return x;
        }



       // journals

        static public dgCommandListJournal listCommandJourna(String obisKod){


            // Maps a journal code to the matching six-entry list method, wrapped in a
            // dgCommandListJournal delegate. The list is built only when the delegate is called.
            // The codes handled run from 00.00.99.98.00.255 to 00.00.99.98.09.255, ten in all. Any
            // other code, null included, returns null, so callers must check the result. Example:
            // "00.00.99.98.03.255" returns the delegate for paramJornalDataCorrection.
            if (obisKod == "00.00.99.98.00.255") return new dgCommandListJournal(ClassDataString.paramJornalEventVoltage);
            if (obisKod == "00.00.99.98.01.255") return new dgCommandListJournal(ClassDataString.paramJornalEventCurrent);
            if (obisKod == "00.00.99.98.03.255") return new dgCommandListJournal(ClassDataString.paramJornalDataCorrection);
            if (obisKod == "00.00.99.98.09.255") return new dgCommandListJournal(ClassDataString.paramJornalQualityNet);
            if (obisKod == "00.00.99.98.02.255") return new dgCommandListJournal(ClassDataString.paramJornalEventPowerOnOff);
            if (obisKod == "00.00.99.98.04.255") return new dgCommandListJournal(ClassDataString.paramJornalEventsExternalInfluences);
            if (obisKod == "00.00.99.98.05.255") return new dgCommandListJournal(ClassDataString.paramJornalCommunicationEvents);
            if (obisKod == "00.00.99.98.06.255") return new dgCommandListJournal(ClassDataString.paramJornalAccessСontrolEvents);
            if (obisKod == "00.00.99.98.07.255") return new dgCommandListJournal(ClassDataString.paramJornalSelfDiagnosticsEvents);
            if (obisKod == "00.00.99.98.08.255") return new dgCommandListJournal(ClassDataString.paramJornalExcessTangentEvents);
          // Null is the only result for an unmatched code; no exception is thrown.
          return null;
        }


        /// <summary>
        /// Six-entry journal request for any code. For each of the ten codes in listCommandJourna
        /// it gives the same entries as the mapped method. Example: "00.00.99.98.01.255" matches
        /// paramJornalEventCurrent.
        /// </summary>
        static public List<String> paramReadJornalEvent(String obisKod) { return new List<String>() { 
                "07,"+obisKod+",01",
                "07,"+obisKod+",04",
                "07,"+obisKod+",05",
                "07,"+obisKod+",06",
                "07,"+obisKod+",07",
                "07,"+obisKod+",08"
        }; }
        /// <summary>
        /// The plain journal lists hold attributes 01 and 04-08. Each SelectiveData counterpart
        /// adds attribute 03 as a seventh, last entry.
        /// </summary>
        static public List<String> paramJornalEventVoltage() { return new List<String>() { 
                "07,00.00.99.98.00.255,01",
                "07,00.00.99.98.00.255,04",
                "07,00.00.99.98.00.255,05",
                "07,00.00.99.98.00.255,06",
                "07,00.00.99.98.00.255,07",
                "07,00.00.99.98.00.255,08"
        }; }
        /// <summary>
        /// Seven-entry counterpart of paramJornalEventVoltage, same code.
        /// </summary>
        static public List<String> paramJornalEventVoltageSelectiveData() { return new List<String>() { 
                "07,00.00.99.98.00.255,01",
                "07,00.00.99.98.00.255,04",
                "07,00.00.99.98.00.255,05",
                "07,00.00.99.98.00.255,06",
                "07,00.00.99.98.00.255,07",
                "07,00.00.99.98.00.255,08",
                "07,00.00.99.98.00.255,03"
        }; }
        /// <summary>
        /// Current journal, code 00.00.99.98.01.255; listCommandJourna returns this method for that
        /// code.
        /// </summary>
        static public List<String> paramJornalEventCurrent() { return new List<String>() { 
                "07,00.00.99.98.01.255,01",
                "07,00.00.99.98.01.255,04",
                "07,00.00.99.98.01.255,05",
                "07,00.00.99.98.01.255,06",
                "07,00.00.99.98.01.255,07",
                "07,00.00.99.98.01.255,08"
        }; }
        /// <summary>
        /// Seven-entry counterpart of paramJornalEventCurrent.
        /// </summary>
        static public List<String> paramJornalEventCurrentSelectiveData() { return new List<String>() { 
                "07,00.00.99.98.01.255,01",
                "07,00.00.99.98.01.255,04",
                "07,00.00.99.98.01.255,05",
                "07,00.00.99.98.01.255,06",
                "07,00.00.99.98.01.255,07",
                "07,00.00.99.98.01.255,08",
                "07,00.00.99.98.01.255,03"
        }; }
        /// <summary>
        /// Code 00.00.99.98.03.255; listCommandJourna returns this method for that code.
        /// </summary>
        static public List<String> paramJornalDataCorrection() { return new List<String>() { 
                "07,00.00.99.98.03.255,01",
                "07,00.00.99.98.03.255,04",
                "07,00.00.99.98.03.255,05",
                "07,00.00.99.98.03.255,06",
                "07,00.00.99.98.03.255,07",
                "07,00.00.99.98.03.255,08"
        }; }
        /// <summary>
        /// Code 00.00.99.98.09.255, the last code listCommandJourna handles.
        /// </summary>
        static public List<String> paramJornalQualityNet() { return new List<String>() { 
                "07,00.00.99.98.09.255,01",
                "07,00.00.99.98.09.255,04",
                "07,00.00.99.98.09.255,05",
                "07,00.00.99.98.09.255,06",
                "07,00.00.99.98.09.255,07",
                "07,00.00.99.98.09.255,08"
        }; }
        /// <summary>
        /// Seven-entry counterpart of paramJornalDataCorrection, with the same code,
        /// 00.00.99.98.03.255.
        /// </summary>
        static public List<String> paramJornalparamJornalDataCorrectionSelectiveData() { return new List<String>() { 
                "07,00.00.99.98.03.255,01",
                "07,00.00.99.98.03.255,04",
                "07,00.00.99.98.03.255,05",
                "07,00.00.99.98.03.255,06",
                "07,00.00.99.98.03.255,07",
                "07,00.00.99.98.03.255,08",
                "07,00.00.99.98.03.255,03"
        }; }

        /// <summary>
        /// Code 00.00.99.98.02.255; listCommandJourna returns this method for that code.
        /// </summary>
        static public List<String> paramJornalEventPowerOnOff() { return new List<String>() { 
                "07,00.00.99.98.02.255,01",
                "07,00.00.99.98.02.255,04",
                "07,00.00.99.98.02.255,05",
                "07,00.00.99.98.02.255,06",
                "07,00.00.99.98.02.255,07",
                "07,00.00.99.98.02.255,08"
        }; }
        /// <summary>
        /// Holds the same six entries as paramJornalEventPowerOnOff, with attribute 3 last.
        /// </summary>
        static public List<String> paramJornalEventPowerOnOffSelectiveData() { return new List<String>() { 
                "07,00.00.99.98.02.255,01",
                "07,00.00.99.98.02.255,04",
                "07,00.00.99.98.02.255,05",
                "07,00.00.99.98.02.255,06",
                "07,00.00.99.98.02.255,07",
                "07,00.00.99.98.02.255,08",
                "07,00.00.99.98.02.255,03"
        }; }
        /// <summary>
        /// Code 00.00.99.98.04.255; listCommandJourna returns this method for that code.
        /// </summary>
        static public List<String> paramJornalEventsExternalInfluences() { return new List<String>() { 
                "07,00.00.99.98.04.255,01",
                "07,00.00.99.98.04.255,04",
                "07,00.00.99.98.04.255,05",
                "07,00.00.99.98.04.255,06",
                "07,00.00.99.98.04.255,07",
                "07,00.00.99.98.04.255,08"
        }; }
        /// <summary>
        /// Holds the same six entries as paramJornalEventsExternalInfluences, with attribute 3 last.
        /// </summary>
        static public List<String> paramJornalEventsExternalInfluencesSelectiveData() { return new List<String>() { 
                "07,00.00.99.98.04.255,01",
                "07,00.00.99.98.04.255,04",
                "07,00.00.99.98.04.255,05",
                "07,00.00.99.98.04.255,06",
                "07,00.00.99.98.04.255,07",
                "07,00.00.99.98.04.255,08",
                "07,00.00.99.98.04.255,03"
        }; }
        /// <summary>
        /// Code 00.00.99.98.05.255; listCommandJourna returns this method for that code.
        /// </summary>
        static public List<String> paramJornalCommunicationEvents() { return new List<String>() { 
                "07,00.00.99.98.05.255,01",
                "07,00.00.99.98.05.255,04",
                "07,00.00.99.98.05.255,05",
                "07,00.00.99.98.05.255,06",
                "07,00.00.99.98.05.255,07",
                "07,00.00.99.98.05.255,08"
        }; }
        /// <summary>
        /// Holds the same six entries as paramJornalCommunicationEvents, with attribute 3 last.
        /// </summary>
        static public List<String> paramJornalCommunicationEventsSelectiveData() { return new List<String>() { 
                "07,00.00.99.98.05.255,01",
                "07,00.00.99.98.05.255,04",
                "07,00.00.99.98.05.255,05",
                "07,00.00.99.98.05.255,06",
                "07,00.00.99.98.05.255,07",
                "07,00.00.99.98.05.255,08",
                "07,00.00.99.98.05.255,03"
        }; }
        /// <summary>
        /// Code 00.00.99.98.06.255; listCommandJourna returns this method for that code.
        /// </summary>
        static public List<String> paramJornalAccessСontrolEvents() { return new List<String>() { 
                "07,00.00.99.98.06.255,01",
                "07,00.00.99.98.06.255,04",
                "07,00.00.99.98.06.255,05",
                "07,00.00.99.98.06.255,06",
                "07,00.00.99.98.06.255,07",
                "07,00.00.99.98.06.255,08"
        }; }
        /// <summary>
        /// Holds the same six entries as paramJornalAccessСontrolEvents, with attribute 3 last.
        /// </summary>
        static public List<String> paramJornalccessСontrolEventsSelectiveData() { return new List<String>() { 
                "07,00.00.99.98.06.255,01",
                "07,00.00.99.98.06.255,04",
                "07,00.00.99.98.06.255,05",
                "07,00.00.99.98.06.255,06",
                "07,00.00.99.98.06.255,07",
                "07,00.00.99.98.06.255,08",
                "07,00.00.99.98.06.255,03"
        }; }

        /// <summary>
        /// Uses code 00.00.99.98.13.255, for which listCommandJourna returns null. This list is the
        /// only way here to request that code's seven entries.
        /// </summary>
        static public List<String> paramJornaCorrectionDateTimeSelectiveData() { return new List<String>() { 
            "07,00.00.99.98.13.255,01", 
            "07,00.00.99.98.13.255,04", 
            "07,00.00.99.98.13.255,05", 
            "07,00.00.99.98.13.255,06", 
            "07,00.00.99.98.13.255,07", 
            "07,00.00.99.98.13.255,08", 
            "07,00.00.99.98.13.255,03"
        }; }

        /// <summary>
        /// Code 00.00.99.98.07.255; listCommandJourna returns this method for that code.
        /// </summary>
        static public List<String> paramJornalSelfDiagnosticsEvents() { return new List<String>() { 
                "07,00.00.99.98.07.255,01",
                "07,00.00.99.98.07.255,04",
                "07,00.00.99.98.07.255,05",
                "07,00.00.99.98.07.255,06",
                "07,00.00.99.98.07.255,07",
                "07,00.00.99.98.07.255,08"
        }; }
        /// <summary>
        /// Seven-entry counterpart of paramJornalSelfDiagnosticsEvents.
        /// </summary>
        static public List<String> paramJornalSelfDiagnosticsEventsSelectiveData() { return new List<String>() { 
                "07,00.00.99.98.07.255,01",
                "07,00.00.99.98.07.255,04",
                "07,00.00.99.98.07.255,05",
                "07,00.00.99.98.07.255,06",
                "07,00.00.99.98.07.255,07",
                "07,00.00.99.98.07.255,08",
                "07,00.00.99.98.07.255,03"
        }; }
        /// <summary>
        /// Code 00.00.99.98.08.255; listCommandJourna returns this method for that code.
        /// </summary>
        static public List<String> paramJornalExcessTangentEvents() { return new List<String>() { 
                "07,00.00.99.98.08.255,01",
                "07,00.00.99.98.08.255,04",
                "07,00.00.99.98.08.255,05",
                "07,00.00.99.98.08.255,06",
                "07,00.00.99.98.08.255,07",
                "07,00.00.99.98.08.255,08"
        }; }
        /// <summary>
        /// Seven-entry counterpart of paramJornalExcessTangentEvents.
        /// </summary>
        static public List<String> paramJornalExcessTangentEventsSelectiveData() { return new List<String>() { 
                "07,00.00.99.98.08.255,01",
                "07,00.00.99.98.08.255,04",
                "07,00.00.99.98.08.255,05",
                "07,00.00.99.98.08.255,06",
                "07,00.00.99.98.08.255,07",
                "07,00.00.99.98.08.255,08",
                "07,00.00.99.98.08.255,03"
        }; }
        /// <summary>
        /// Attribute 03 before attribute 02 of one class 07 object.
        /// </summary>
        static public List<String> paramCaptureObject()
        {
            List<String> x = new List<string>() { 
                "07,01.00.94.07.01.255,03",//Захват объекта	
                "07,01.00.94.07.01.255,02"//Объект календаря	
                                               };
            return x;
        }
       
        /// <summary>
        /// The three class 15 lists read attributes 01-07 of codes that differ only in the fifth
        /// group: 01, 02 and 03.
        /// </summary>
        static public List<String> paramClassid15Access16()
        {
            List<String> x = new List<string>() { 
                "15,00.00.40.00.01.255,01",	
                "15,00.00.40.00.01.255,02",	
                "15,00.00.40.00.01.255,03",	
                "15,00.00.40.00.01.255,04",
                "15,00.00.40.00.01.255,05",
                "15,00.00.40.00.01.255,06",	
                "15,00.00.40.00.01.255,07"
            };
            return x;
        }
        /// <summary>
        /// Fifth group 02; otherwise the same as paramClassid15Access16.
        /// </summary>
        static public List<String> paramClassid15Access32()
        {
            List<String> x = new List<string>() { 
                "15,00.00.40.00.02.255,01",	
                "15,00.00.40.00.02.255,02",	
                "15,00.00.40.00.02.255,03",	
                "15,00.00.40.00.02.255,04",
                "15,00.00.40.00.02.255,05",
                "15,00.00.40.00.02.255,06",	
                "15,00.00.40.00.02.255,07"
            };
            return x;
        }
        /// <summary>
        /// Fifth group 03; otherwise the same as paramClassid15Access16.
        /// </summary>
        static public List<String> paramClassid15Access48()
        {
            List<String> x = new List<string>() { 
                "15,00.00.40.00.03.255,01",	
                "15,00.00.40.00.03.255,02",	
                "15,00.00.40.00.03.255,03",	
                "15,00.00.40.00.03.255,04",
                "15,00.00.40.00.03.255,05",
                "15,00.00.40.00.03.255,06",	
                "15,00.00.40.00.03.255,07"
            };
            return x;
        }

    }
}
