/*
 * Turns numeric event codes into Russian-language descriptions for several journals: voltage,
 * current, power on/off, parameter changes, external influences, communication, access control,
 * self-diagnosis, tangent excess and network quality. Most journals have a string array whose
 * index is the event code, and a matching static lookup method that checks only the upper bound
 * and returns an empty string past the end. Network-quality codes use a switch over single-bit
 * values instead of an array. Every member is static and nothing is written after the static
 * initializers run, so lookups can be called in any order. The tables declared public can also be
 * read directly, which bypasses the bounds check.
 */
using System;

namespace DecoderLibrary
{
    /// <summary>
    /// Has no instance fields or instance methods, so callers use the type name directly. The class
    /// is not declared static, so creating an instance compiles but gives access to nothing extra.
    /// </summary>
    public class ClassDefinitionToDecoder
    {
        /// <summary>
        /// Voltage-journal texts, indexed by event code. Slot 0 holds the placeholder "start" so
        /// that real codes begin at 1. Codes 1 to 26 follow, giving 27 elements, so
        /// nameCodEventVoltage returns an empty string for any code from 27 upward. Inserting an
        /// entry in the middle would shift every later code to the wrong text, so new texts belong
        /// at the end.
        /// </summary>
        static readonly string[] codEventVoltage = { "start",                                                               //0
                                                     "Фаза А - пропадание напряжения",                                      //1
                                                     "Фаза А - восстановление напряжения",                                  //2
                                                     "Фаза В - пропадание напряжения",                                      //3
                                                     "Фаза В - восстановление напряжения",                                  //4 
                                                     "Фаза С - пропадание напряжения",                                      //5
                                                     "Фаза С - восстановление напряжения",                                  //6
                                                     "Превышение напряжения любой фазы",                                    // 7
                                                     "Окончание перенапряжения любой фазы",                                 // 8
                                                     "Низкое напряжение любой фазы - начало",                               // 9
                                                     "Низкое напряжение любой фазы - окончание",                            // 10
                                                     "Превышение коэффициента несимметрии напряжений по обратной последовательности - начало",  // 11
                                                     "Превышение коэффициента несимметрии напряжений по обратной последовательности - окончание",   // 12
                                                     "Фаза А - перенапряжение начало",                                      //13
                                                     "Фаза А - перенапряжение окончание",                                   //14
                                                     "Фаза В - перенапряжение начало",                                      //15
                                                     "Фаза В - перенапряжение окончание",                                   //16 
                                                     "Фаза С - перенапряжение начало",                                      //17
                                                     "Фаза С - перенапряжение окончание",                                   //18
                                                     "Фаза А - провал начало",                                              //19
                                                     "Фаза А - провал окончание",                                           //20
                                                     "Фаза В - провал начало",                                              //21
                                                     "Фаза В - провал окончание",                                           //22 
                                                     "Фаза С - провал начало",                                              //23
                                                     "Фаза С - провал окончание",                                            //24
                                                     "Неправильная последовательность фаз начало",                          //25
                                                     "Неправильная последовательность фаз окончание"                        //26
                                                     };
        /// <summary>
        /// Current-journal texts: 32 elements covering codes 0 to 31. From 1 to 30 each odd code is
        /// the start or break of a condition and the next even code is its end or recovery, for
        /// example 7 is a break of phase A and 8 its restoration. Code 31 stands alone with no
        /// closing partner. The comma after the last element is allowed by C# array initializers
        /// and adds no element.
        /// </summary>
        static readonly string[] codEventCorrent = {"start", 
                                                  "Фаза А - экспорт начало",                                                    //1
                                                  "Фаза А - экспорт окончание",                                                 //2
                                                  "Фаза В - экспорт начало",                                                    //3
                                                  "Фаза В - экспорт окончание",                                                 //4
                                                  "Фаза С - экспорт начало",                                                    //5
                                                  "Фаза С - экспорт окончание",                                                 //6
                                                  "Обрыв трансформатора тока фазы А",                                           //7
                                                  "Восстановление трансформатора тока фазы А",                                  //8
                                                  "Обрыв трансформатора тока фазы В",                                           //9
                                                  "Восстановление трансформатора тока фазы В",                                  //10
                                                  "Обрыв трансформатора тока фазы С",                                           //11
                                                  "Восстановление трансформатора тока фазы С",                                  //12
                                                  "Разбаланс токов - начало",                                                   //13
                                                  "Разбаланс токов - окончание",                                                //14
                                                  "Замыкание трансформатора тока — начало",                                     //15
                                                  "Окончание замыкания трансформатора тока",                                    //16
                                                  "Превышение тока любой фазы — начало",                                        //17
                                                  "Окончание превышения тока любой фазы",                                       //18
                                                  "Фаза А - наличие тока при отсутствии напряжения начало",                     //19
                                                  "Фаза А - наличие тока при отсутствии напряжения окончание",                  //20
                                                  "Фаза В - наличие тока при отсутствии напряжения начало",                     //21
                                                  "Фаза В - наличие тока при отсутствии напряжения окончание",                  //22
                                                  "Фаза С - наличие тока при отсутствии напряжения начало",                     //23
                                                  "Фаза С - наличие тока при отсутствии напряжения окончание",                  //24
                                                  "Фаза А - превышение максимального тока начало",                              //25 
                                                  "Фаза А - превышение максимального тока окончание",                           //26
                                                  "Фаза В - превышение максимального тока начало",                              //27
                                                  "Фаза В - превышение максимального тока окончание",                           //28
                                                  "Фаза С - превышение максимального тока начало",                              //29
                                                  "Фаза С - превышение максимального тока окончание",                           //30
                                                  "Наличие тока при отсутствии напряжения(обрыв нейтрали)",                     //31
                                                    };
        /// <summary>
        /// Power and load-relay texts: 14 elements, codes 0 to 13. Codes 8 to 11 and 13 are local
        /// disconnections for different causes. Code 12 is the local reconnection when voltage
        /// returns to normal. Code 5 is a permission and has no on/off partner.
        /// </summary>
        static readonly string[] codEventPowerOnOff = {     "start",
                                                      "Выключение питания счетчика",                                        //1
                                                      "Включение питания счетчика",                                         //2
                                                      "Выключение абонента дистанционное",                                  //3
                                                      "Включение абонента дистанционное",                                   //4
                                                      "Получение разрешения на включение абоненту",                         //5
                                                      "Выключение реле нагрузки абонентом",                                 //6
                                                      "Включение реле нагрузки абонентом",                                  //7
                                                      "Выключение локальное по превышению лимита мощности",                 //8
                                                      "Выключение локальное по превышению максимального тока",              //9
                                                      "Выключение локальное при воздействии магнитного поля",               //10
                                                      "Выключение локальное по превышению напряжения",                      //11
                                                      "Включение локальное при возвращение напряжения в норму",             //12
                                                      "Выключение локальное по наличию тока при отсутствии напряжения"      //13
                                                      };
        /// <summary>
        /// Parameter-change texts: 69 elements. Counting the elements puts the last one, "Коррекция
        /// времени", at code 68. Codes 35 to 48 are journal and profile clearings, and 53 to 60
        /// concern encryption keys and security levels. For example, code 3 returns "Установка
        /// времени" and code 69 or higher returns an empty string.
        /// </summary>
        static readonly string[] codEventDataCorrection = {         "start",
                                                          "Изменение адреса или скорости обмена RS-485-1",          //1 
                                                          "Изменение адреса или скорости обмена RS-485-2",          //2
                                                          "Установка времени",                                      //3
                                                          "Изменение параметров перехода на летнее время",          //4
                                                          "Изменение сезонного профиля тарифного расписания (ТР)",  //5
                                                          "Изменение недельного профиля ТР",                        //6
                                                          "Изменение суточного профиля ТР",                         //7
                                                          "Изменение даты активации ТР",                            //8
                                                          "Активация ТР",                                           //9
                                                          "Изменение  расчетного дня/часа (РДЧ)",                   //10
                                                          "Изменение режима индикации (параметры)",                 //11
                                                          "Изменение режима индикации (автопереключение)",          //12
                                                          "Изменение пароля низкой секретности (на чтение)",        //13
                                                          "Изменение пароля высокой секретности (на запись)",       //14
                                                          "Изменение данных точки учета",                           //15
                                                          "Изменение коэффициента трансформации по току",           //16
                                                          "Изменение коэффициента трансформации по напряжению",    //17
                                                          "Изменение параметров линии для вычисления потерь в ЛЭП", //18
                                                          "Изменение лимита мощности для отключения",               //19
                                                          "Изменение интервала времени на отключение по мощности",  //20
                                                          "Изменение интервала времени на отключение по превышению максимального тока",  //21
                                                          "Изменение интервала времени на отключение по максимальному напряжению",   //22
                                                          "Изменение интервала времени на отключение по воздействию магнитного поля",  //23
                                                          "Изменение порога для фиксации перерыва в питании",       //24
                                                          "Изменение порога для фиксации перенапряжения",           //25
                                                          "Изменение порога для фиксации провала напряжения",        //26
                                                          "Изменение порога для фиксации превышения тангенса",      //27
                                                          "Изменение порога для фиксации  коэффициента несимметрии напряжений",    //28
                                                          "Изменение согласованного напряжения",                     //29
                                                          "Изменение интервала интегрирования пиковой мощности",     //30
                                                          "Изменение периода захвата профиля 1",                    //31
                                                          "Изменение периода захвата профиля 2",                    //32
                                                          "Изменение режима подсветки LCD",                         //33
                                                          "Изменение режима телеметрии",                            //34
                                                          "Очистка месячного журнала",                              //35
                                                          "Очистка суточного журнала",                              //36
                                                          "Очистка журнала напряжения",                             //37
                                                          "Очистка журнала тока",                                   //38
                                                          "Очистка журнала вкл/выкл",                               //39
                                                          "Очистка журнала внешних воздействий",                    //40
                                                          "Очистка журнала соединений",                             //41
                                                          "Очистка журнала несанкционированного доступа",           //42
                                                          "Очистка журнала качества сети",                          //43
                                                          "Очистка журнала тангенса",                               //44 
                                                          "Очистка журнала входов/выходов",                         //45 
                                                          "Очистка профиля 1",                                      //46
                                                          "Очистка профиля 2",                                      //47
                                                          "Очистка профиля 3",                                      //48
                                                          "Изменение таблицы специальных дней",                     //49 
                                                          "Изменение режима управления реле",                       //50
                                                          "Фиксация показаний в месячном журнале",                  //51
                                                          "Изменение режима инициативного выхода",                  //52
                                                          "Изменение одноадресного ключа шифрования для низкой секретности",    //53
                                                          "Изменение широковещательного ключа шифрования для низкой секретности", //54
                                                          "Изменение одноадресного ключа шифрования для высокой секретности",    //55
                                                          "Изменение широковещательного ключа шифрования для высокой секретности", //56
                                                          "Изменение ключа аутентификации для высокой секретности",      //57
                                                          "Изменение мастер-ключа",                                 //58
                                                          "Изменение уровня безопасности для низкой секретности",   //59
                                                          "Изменение уровня безопасности для высокой секретности",   //60
                                                          "Изменение номера дистанционного дисплея",                 //61
                                                          "Изменение режима учета активной энергии",                //62
                                                          "Установка времени по GPS/ГЛОНАСС",                       //63 
                                                          "Изменение режима отключения по обрыву нейтрали",         //64  
                                                          "Обновление ПО",                                          //65
                                                          "Изменение режима отключения по разбалансу токов",        //66
                                                          "Изменение режима отключения по температуре",             //67
                                                          "Коррекция времени"};
        /// <summary>
        /// External-influence texts: 5 elements, codes 0 to 4, with "Описание" in slot 0 instead of
        /// "start". The field is public, so other code may index it directly. readonly fixes only
        /// the array reference, so elements can still be reassigned through this field.
        /// </summary>
        static public readonly string[] eventsExternalInfluences = {	"Описание",
                                                                       "Магнитное поле - начало",                   //1
                                                                       "Магнитное поле - окончание",                //2
                                                                       "Срабатывание электронной пломбы крышки клеммников", //3
                                                                       "Срабатывание электронной пломбы корпуса" //4
                                                                       };
        /// <summary>
        /// Connection texts: 3 elements, where code 1 is a dropped connection and code 2 an
        /// established one. Any code of 3 or more maps to an empty string through
        /// nameEventsCommunication.
        /// </summary>
        static public readonly string[] eventsCommunication = { "Описание",
                                                              "Разорвано соединение(интерфейс)",                //1
                                                              "Установлено соединение(интерфейс)" };            //2
        /// <summary>
        /// Access-control texts: 3 elements, with code 1 an unauthorized-access attempt and code 2
        /// a protocol violation.
        /// </summary>
        static public readonly string[] accessControlEvents = { "Описание",
                                                              "Попытка несанкционированного доступа(интерфейс)",      //1
                                                              "Нарушение требований протокола" };                     //2
        /// <summary>
        /// Self-diagnosis texts: 13 elements. Code 1 is meter initialization. The computing unit at
        /// code 4 has only an error entry, so before it the error codes are even (2 error, 3
        /// normal) and after it they are odd (5 error, 6 normal, up to 11 error, 12 normal).
        /// </summary>
        static public readonly string[] eventsSelfDiagnosises = {"Описание",
                                                                "Инициализация счетчика",                   //1
                                                                "Измерительный блок — ошибка",              //2
                                                                "Измерительный блок — норма",               //3
                                                                "Вычислительный блок — ошибка",             //4
                                                                "Часы реального времени — ошибка",          //5
                                                                "Часы реального времени — норма",           //6
                                                                "Блок питания - ошибка",                    //7
                                                                "Блок питания - норма",                     //8
                                                                "Дисплей — ошибка",                         //9
                                                                "Дисплей — норма",                          //10
                                                                "Блок памяти — ошибка",                     //11
                                                                "Блок памяти - норма"                      //12
                                                                };
        
        /// <summary>
        /// Tangent-threshold texts: 3 elements, code 1 the start and code 2 the end of exceeding
        /// the threshold. The comma after the last element adds no entry.
        /// </summary>
        static public readonly string[] eventsExcessTangent = {"Описание",
                                                              "Превышение установленного порога - начало", //1
                                                              "Превышение установленного порога - окончание", //2
                                                              };
       
        
        /// <summary>
        /// Returns the voltage text stored at index x. Code 0 returns "start" rather than an empty
        /// string, so callers that treat an empty result as unknown will accept code 0 as known.
        /// </summary>
        public static string nameCodEventVoltage(int x)
        {
            
            // Only the upper bound is checked. For x = 26 the last element is returned, and for x
            // = 27 the else branch returns String.Empty. A negative x passes this test and the
            // array access throws IndexOutOfRangeException, so callers must pass non-negative
            // codes.
            if (x < codEventVoltage.Length)
            { return codEventVoltage[x]; }
            else
                return String.Empty;
        }

        /// <summary>
        /// Looks up a current-journal code using the same index-equals-code scheme as
        /// nameCodEventVoltage. Code 31 is the highest code that returns text.
        /// </summary>
        public static string nameCodEventCureent(int x)
        {
            // For x = 31 the neutral-break text is returned, and for x = 32 the result is
            // string.Empty. A negative x passes the test and makes the array access throw.
            if (x < codEventCorrent.Length)
            { return codEventCorrent[x]; }
            else
                return string.Empty;
        }

        /// <summary>
        /// Looks up a power and relay code, where 13 is the highest code with text and 0 returns
        /// "start".
        /// </summary>
        public static string nameCodEventPowerOnOff(int x)
        {
            // For x = 13 the last local-disconnection text is returned, and for x = 14 the result
            // is empty. As elsewhere, only the upper bound is guarded.
            if (x < codEventPowerOnOff.Length)
            { return codEventPowerOnOff[x]; }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Looks up a parameter-change code. Because the table is the longest, the valid range here
        /// is 0 to 68.
        /// </summary>
        public static string namecodEventDataCorrection(int x)
        {
            // For x = 68 "Коррекция времени" is returned, and for x = 69 or any larger value, such
            // as a full byte of 255, the result is string.Empty.
            if (x < codEventDataCorrection.Length)
            { return codEventDataCorrection[x]; }
            else
                return string.Empty;
        }
        /// <summary>
        /// Reads the public external-influence table through a guarded lookup. Code 0 yields
        /// "Описание", not an empty string.
        /// </summary>
        public static string nameEventsExternalInfluences(int x)
        {
            // Codes 0 to 4 return text and 5 upward returns empty. A negative code throws instead
            // of returning empty.
            if (x < eventsExternalInfluences.Length)
            { return eventsExternalInfluences[x];   }
            else
                return string.Empty;
        }
        /// <summary>
        /// Looks up a connection code in the 3-element table.
        /// </summary>
        public static string nameEventsCommunication(int x)
        {
            // For x = 2 the established-connection text is returned, and for x = 3 the result is
            // empty.
            if (x < eventsCommunication.Length)
            { return eventsCommunication[x]; }
            else
                return string.Empty;
        }

        /// <summary>
        /// Looks up an access-control code in the 3-element table, using the same upper-bound rule.
        /// </summary>
        public static string nameAccessControlEvents(int x)
        {
            // Codes 0 to 2 return text and 3 upward returns string.Empty.
            if (x < accessControlEvents.Length)
            { return accessControlEvents[x]; }
            else
                return string.Empty;
        }

        /// <summary>
        /// Looks up a self-diagnosis code. The error/normal parity changes at code 4 (see the
        /// table), so callers cannot infer error or normal from whether the code is odd or even.
        /// </summary>
        public static string nameEventsSelfDiagnosises(int x)
        {
            // For x = 12 the memory-normal text is returned, and for x = 13 the result is empty.
            if (x < eventsSelfDiagnosises.Length)
            { return eventsSelfDiagnosises[x]; }
            else
                return string.Empty;
        }

        /// <summary>
        /// Looks up a tangent-threshold code in the 3-element table.
        /// </summary>
        public static string nameEventsExcessTangent(int x)
        {
            // For x = 2 the end-of-excess text is returned, and for x = 3 the result is empty.
            if (x < eventsExcessTangent.Length)
            { return eventsExcessTangent[x]; }
            else
                return string.Empty;
        }

        /// <summary>
        /// Maps one network-quality flag to its text. Each case is a single bit from 1 (bit 0) to
        /// 128 (bit 7), so a byte holding several set bits must be split into separate bits before
        /// each call. For example, 9 (8 | 1) matches no case and returns an empty string.
        /// </summary>
        public static string nameEventsQualityNetwork(int x)
        {
            // Starts as empty so that any value not matched below, including 0 and negative
            // numbers, returns string.Empty.
            string result = string.Empty;
            // Exact matching is used, not bit tests, so only values with exactly one of the eight
            // low bits set produce text.
            switch (x)
            {
                // Bit 0: voltage dropped by more than 10 %.
                case 1:
                    result = "Снижение напряжения более, чем на  10 %";
                    break;
                // Bits 1 and 2 map to reserve texts that differ only in the case of the first
                // letter, so callers comparing results should not rely on a single spelling.
                case 2:
                    result = "Резерв";
                    break;
                case 4:
                    result = "резерв";
                    break;
                // Bit 3: voltage rose by more than 10 %.
                case 8:
                    result = "Повышение  напряжения более, чем на 10%";
                    break;
                // Bits 4 to 7 cover frequency. 16 and 32 are drops of more than 0.4 Hz and 0.2 Hz,
                // and 64 and 128 are rises of more than 0.2 Hz and 0.4 Hz, so the two outer bits
                // hold the larger deviations.
                case 16:
                    result = "Снижение частоты более, чем на 0,4 Гц";
                    break;
                case 32:
                    result = "Снижение частоты более, чем на 0,2 Гц";
                    break;
                case 64:
                    result = "Увеличение частоты более, чем на 0,2 Гц";
                    break;
                case 128:
                    result = "Увеличение частоты более, чем на 0,4 Гц";
                    break;
                // Catches 0, combined bits such as 3 or 255, values above 128 and negatives. None
                // of these throw, unlike the array lookups above.
                default:
                    result = string.Empty;
                    break;
            }
            // The value from the switch is returned unchanged.
            return result;
        }

    }
}
