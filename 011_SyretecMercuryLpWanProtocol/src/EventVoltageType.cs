using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Типы событий по качеству электроэнергии для Меркурий
    /// </summary>
    public enum EventVoltageType
    {
        /// None
        [Settings("None")]
        None = 0,
        /// Выключение питания по фазе - фаза A
        [Settings("Voltage, phase A - off")]
        VoltageOffL1 = 1,
        /// Включение питания по фазе - фаза A
        [Settings("Voltage, phase A - on")]
        VoltageOnL1 = 2,
        /// Выключение питания по фазе - фаза B
        [Settings("Voltage, phase B - off")]
        VoltageOffL2 = 3,
        /// Включение питания по фазе - фаза B
        [Settings("Voltage, phase B - on")]
        VoltageOnL2 = 4,
        /// Выключение питания по фазе - фаза C
        [Settings("Voltage, phase C - off")]
        VoltageOffL3 = 5,
        /// Включение питания по фазе - фаза C
        [Settings("Voltage, phase C - on")]
        VoltageOnL3 = 6,
        /// Высокое напряжение - Начало события
        [Settings("High voltage - start")]
        VoltageHighStart = 7,
        /// Высокое напряжение - Конец события
        [Settings("High voltage - end")]
        VoltageHighEnd = 8,
        /// Низкое напряжение - Начало события
        [Settings("Low voltage - start")]
        VoltageLowStart = 9,
        /// Низкое напряжение - Конец события
        [Settings("Low voltage - end")]
        VoltageLowEnd = 10,
        /// Высокий К2 - Начало события
        [Settings("High K2U - start")]
        K2UHighStart = 11,
        /// Высокий К2 - Конец события
        [Settings("High K2U - end")]
        K2UHighEnd = 12,
        /// Высокое напряжение - фаза A - начало
        [Settings("High voltage, phase A - start")]
        VoltageHighStartL1 = 13,
        /// Высокое напряжение - фаза A - конец
        [Settings("High voltage, phase A - end")]
        VoltageHighEndL1 = 14,
        /// Высокое напряжение - фаза B - начало
        [Settings("High voltage, phase B - start")]
        VoltageHighStartL2 = 15,
        /// Высокое напряжение - фаза B - конец
        [Settings("High voltage, phase B - end")]
        VoltageHighEndL2 = 16,
        /// Высокое напряжение - фаза C - начало
        [Settings("High voltage, phase C - start")]
        VoltageHighStartL3 = 17,
        /// Высокое напряжение - фаза C - конец
        [Settings("High voltage, phase C - end")]
        VoltageHighEndL3 = 18,
        /// Низкое напряжение - фаза A - начало
        [Settings("Low voltage, phase A - start")]
        VoltageLowStartL1 = 19,
        /// Низкое напряжение - фаза A - конец
        [Settings("Low voltage, phase A - end")]
        VoltageLowEndL1 = 20,
        /// Низкое напряжение - фаза B - начало
        [Settings("Low voltage, phase B - start")]
        VoltageLowStartL2 = 21,
        /// Низкое напряжение - фаза B - конец
        [Settings("Low voltage, phase B - end")]
        VoltageLowEndL2 = 22,
        /// Низкое напряжение - фаза C - начало
        [Settings("Low voltage, phase C - start")]
        VoltageLowStartL3 = 23,
        /// Низкое напряжение - фаза C - конец
        [Settings("Low voltage, phase C - end")]
        VoltageLowEndL3 = 24,
        /// Неправильный порядок чередования фаз - Начало события
        [Settings("Incorrect phase sequence - start")]
        IncorrectPhasesStart = 25,
        /// Неправильный порядок чередования фаз - Конец события
        [Settings("Incorrect phase sequence - end")]
        IncorrectPhasesEnd = 26,
    }
}
