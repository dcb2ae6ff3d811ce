using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Специфичные типы событий для Меркурий
    /// </summary>
    public enum EventSpecificMercuryType
    {
        /// None
        [Settings("None")]
        None = 0,
        /// Коррекция времени конец
        [Settings("Time correction - end")]
        CorrectTimeEnd = 1,
        /// Порог контроля мощности отдачи
        [Settings("Threshold, active power - out")]
        ThresholdPowerOut = 2,
        /// Порог контроля мощности потребления
        [Settings("Threshold, active power - in")]
        ThresholdPowerIn = 3,
        /// Сброс накопленных значений
        [Settings("Reset accumulated energy registers")]
        ResetEnergy = 4,
        /// инициализация массива средних мощностей
        [Settings("Initialization of medium power array")]
        InitProfile = 5,
        /// Порог потребленной электроэнергии по тарифу 1
        [Settings("Threshold, energy, tariff 1")]
        ThresholdEnergyTariff1 = 6,
        /// Порог потребленной электроэнергии по тарифу 2
        [Settings("Threshold, energy, tariff 2")]
        ThresholdEnergyTariff2 = 7,
        /// Порог потребленной электроэнергии по тарифу 3
        [Settings("Threshold, energy, tariff 3")]
        ThresholdEnergyTariff3 = 8,
        /// Порог потребленной электроэнергии по тарифу 4
        [Settings("Threshold, energy, tariff 4")]
        ThresholdEnergyTariff4 = 9,
        /// Изменение порогового значения расхода электроэнергии
        [Settings("Change threshold, energy")]
        ChangeThresholdEnergy = 10,
        /// Изменение в учете технических потерь
        [Settings("Change in accounting for technical losses")]
        ChangeTechnicalLoss = 11,
        /// Срабатывателя контроля состояния отсека зажимов (Закрыть)
        [Settings("Meter terminal cover close")]
        TerminalCoverClose = 12,
        /// Крышки счётчика (Закрыть)
        [Settings("Meter cover close")]
        CoverClose = 13,
        /// Перепрограммирование прибора
        [Settings("Reprogramming the device")]
        ProgramMeter = 14,
        /// Постановка средства измерений на контроль
        [Settings("State meter")]
        StateMeter = 15,
        /// Изменение расписания утреннего и вечернего максимума мощности
        [Settings("Changing the schedule of morning and evening power maximum")]
        ChangeScheduleMorningEveningPowerMax = 16,
        /// Сброс массива максимумов потребляемой мощности
        [Settings("Reset array of power maximum values")]
        ResetPowerMax = 17,
        /// Ток в фазе A - norm
        [Settings("Current, phase A - on")]
        CurrentL1On = 18,
        /// Ток в фазе A - нарушение
        [Settings("Current, phase A - off")]
        CurrentL1Off = 19,
        /// Ток в фазе B - norm
        [Settings("Current, phase B - on")]
        CurrentL2On = 20,
        /// Ток в фазе B - нарушение
        [Settings("Current, phase B - off")]
        CurrentL2Off = 21,
        /// Ток в фазе C - norm
        [Settings("Current, phase C - on")]
        CurrentL3On = 22,
        /// Ток в фазе C - нарушение
        [Settings("Current, phase C - off")]
        CurrentL3Off = 23,
        /// Порог контроля напряжения в фазе 1 - МИН - МИН - начало события
        [Settings("Threshold, voltage, phase 1, absolute minimum - out")]
        ThresholdVoltageL1MinMinOut = 24,
        /// Порог контроля напряжения в фазе 1 - МИН - МИН - конец события
        [Settings("Threshold, voltage, phase 1, absolute minimum - in")]
        ThresholdVoltageL1MinMinIn = 25,
        /// Порог контроля напряжения в фазе 1 - МИН - начало события
        [Settings("Threshold, voltage, phase 1, normal minimum - out")]
        ThresholdVoltageL1MinOut = 26,
        /// Порог контроля напряжения в фазе 1 - МИН - конец события
        [Settings("Threshold, voltage, phase 1, normal minimum - in")]
        ThresholdVoltageL1MinIn = 27,
        /// Порог контроля напряжения в фазе 1 - МАКС - начало события
        [Settings("Threshold, voltage, phase 1, normal maximum - out")]
        ThresholdVoltageL1MaxOut = 28,
        /// Порог контроля напряжения в фазе 1 - МАКС - конец события
        [Settings("Threshold, voltage, phase 1, normal maximum - in")]
        ThresholdVoltageL1MaxIn = 29,
        /// Порог контроля напряжения в фазе 1 - МАКС - МАКС - начало события
        [Settings("Threshold, voltage, phase 1, absolute maximum - out")]
        ThresholdVoltageL1MaxMaxOut = 30,
        /// Порог контроля напряжения в фазе 1 - МАКС - МАКС - конец события
        [Settings("Threshold, voltage, phase 1, absolute maximum - in")]
        ThresholdVoltageL1MaxMaxIn = 31,
        /// Порог контроля напряжения в фазе 2 - МИН - МИН - начало события
        [Settings("Threshold, voltage, phase 2, absolute minimum - out")]
        ThresholdVoltageL2MinMinOut = 32,
        /// Порог контроля напряжения в фазе 2 - МИН - МИН - конец события
        [Settings("Threshold, voltage, phase 2, absolute minimum - in")]
        ThresholdVoltageL2MinMinIn = 33,
        /// Порог контроля напряжения в фазе 2 - МИН - начало события
        [Settings("Threshold, voltage, phase 2, normal minimum - out")]
        ThresholdVoltageL2MinOut = 34,
        /// Порог контроля напряжения в фазе 2 - МИН - конец события
        [Settings("Threshold, voltage, phase 2, normal minimum - in")]
        ThresholdVoltageL2MinIn = 35,
        /// Порог контроля напряжения в фазе 2 - МАКС - начало события
        [Settings("Threshold, voltage, phase 2, normal maximum - out")]
        ThresholdVoltageL2MaxOut = 36,
        /// Порог контроля напряжения в фазе 2 - МАКС - конец события
        [Settings("Threshold, voltage, phase 2, normal maximum - in")]
        ThresholdVoltageL2MaxIn = 37,
        /// Порог контроля напряжения в фазе 2 - МАКС - МАКС - начало события
        [Settings("Threshold, voltage, phase 2, absolute maximum - out")]
        ThresholdVoltageL2MaxMaxOut = 38,
        /// Порог контроля напряжения в фазе 2 - МАКС - МАКС - конец события
        [Settings("Threshold, voltage, phase 2, absolute maximum - in")]
        ThresholdVoltageL2MaxMaxIn = 39,
        /// Порог контроля напряжения в фазе 3 - МИН - МИН - начало события
        [Settings("Threshold, voltage, phase 3, absolute minimum - out")]
        ThresholdVoltageL3MinMinOut = 40,
        /// Порог контроля напряжения в фазе 3 - МИН - МИН - конец события
        [Settings("Threshold, voltage, phase 3, absolute minimum - in")]
        ThresholdVoltageL3MinMinIn = 41,
        /// Порог контроля напряжения в фазе 3 - МИН - начало события
        [Settings("Threshold, voltage, phase 3, normal minimum - out")]
        ThresholdVoltageL3MinOut = 42,
        /// Порог контроля напряжения в фазе 3 - МИН - конец события
        [Settings("Threshold, voltage, phase 3, normal minimum - in")]
        ThresholdVoltageL3MinIn = 43,
        /// Порог контроля напряжения в фазе 3 - МАКС - начало события
        [Settings("Threshold, voltage, phase 3, normal maximum - out")]
        ThresholdVoltageL3MaxOut = 44,
        /// Порог контроля напряжения в фазе 3 - МАКС - конец события
        [Settings("Threshold, voltage, phase 3, normal maximum - in")]
        ThresholdVoltageL3MaxIn = 45,
        /// Порог контроля напряжения в фазе 3 - МАКС - МАКС - начало события
        [Settings("Threshold, voltage, phase 3, absolute maximum - out")]
        ThresholdVoltageL3MaxMaxOut = 46,
        /// Порог контроля напряжения в фазе 3 - МАКС - МАКС - конец события
        [Settings("Threshold, voltage, phase 3, absolute maximum - in")]
        ThresholdVoltageL3MaxMaxIn = 47,
        /// Порог контроля частоты - МИН - МИН - начало события
        [Settings("Threshold, frequency, absolute minimum - out")]
        ThresholdFrequencyMinMinOut = 48,
        /// Порог контроля частоты - МИН - МИН - конец события
        [Settings("Threshold, frequency, absolute minimum - in")]
        ThresholdFrequencyMinMinIn = 49,
        /// Порог контроля частоты - МИН - начало события
        [Settings("Threshold, frequency, normal minimum - out")]
        ThresholdFrequencyMinOut = 50,
        /// Порог контроля частоты - МИН - конец события
        [Settings("Threshold, frequency, normal minimum - in")]
        ThresholdFrequencyMinIn = 51,
        /// Порог контроля частоты - МАКС - начало события
        [Settings("Threshold, frequency, normal maximum - out")]
        ThresholdFrequencyMaxOut = 52,
        /// Порог контроля частоты - МАКС - конец события
        [Settings("Threshold, frequency, normal maximum - in")]
        ThresholdFrequencyMaxIn = 53,
        /// Порог контроля частоты - МАКС - МАКС - начало события
        [Settings("Threshold, frequency, absolute maximum - out")]
        ThresholdFrequencyMaxMaxOut = 54,
        /// Порог контроля частоты - МАКС - МАКС - конец события
        [Settings("Threshold, frequency, absolute maximum - in")]
        ThresholdFrequencyMaxMaxIn = 55,
        /// Изменение группового адреса
        [Settings("Change group address")]
        ChangeGroupAddress = 56,
        /// Изменение месячного лимита потребления электроэнергии
        [Settings("Change energy month limit")]
        ChangeEnergyLimitMonth = 57,
        /// Изменение функции работы оптопорта
        [Settings("Change output optron function")]
        ChangeOptronFunc = 58,
        /// Изменение количества тарифов
        [Settings("Change number of tariffs")]
        ChangeCountTariffs = 59,
        /// Изменение текущего тарифа
        [Settings("Change current tariff")]
        ChangeCurrentTariff = 60,
        /// Сброс защёлки напряжения батарейки
        [Settings("Reset battery voltage latch")]
        ResetBatteryLatch = 61,
        /// Сброс максимумов
        [Settings("Reset maximums")]
        ResetMaximums = 62,
        /// Сброс максимумов установкой джампера
        [Settings("Reset maximums. Jumper")]
        ResetMaximumsJumper = 63,
        /// Сброс ресурса батарейки
        [Settings("Reset battery life")]
        ResetBatteryLife = 64,
        /// Изменение лимитов потребленной электроэнергии по тарифам
        [Settings("Change energy tariff limits")]
        ChangeEnergyLimitTariff = 65,
        /// Изменение флага разрешения дисплея под батарейкой
        [Settings("Change display enable flag under battery")]
        ChangeDisplayEnableBattery = 66,
        /// Изменение флага разрешения работы PLC2 модема
        [Settings("Change PLC2 modem enable flag")]
        ChangePlc2Enable = 67,
        /// Изменение множителя таймаута
        [Settings("Change timeout multiplier")]
        ChangeTimeoutMultiplier = 68,
        /// Обмен данными с PLC1 модемом
        [Settings("Data exchange with PLC1 modem")]
        Plc1Data = 69,
        /// Изменение автомата включения реле
        [Settings("Change automatic switch on relay")]
        ChangeAutoOnRelay = 70,
    }
}
