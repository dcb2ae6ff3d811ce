using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Типы паспортных данных
    /// </summary>
    public enum PassportParamType
    {
        /// <summary>
        /// Неопределено
        /// </summary>
        [Settings("Uncertain")]
        None = 0,

        /// <summary>
        /// Коэффициент трансформации по току
        /// </summary>
        [Settings("CurrentRatio")]
        CurrentRatio = 1,

        /// <summary>
        /// Коэффициент трансформации по напряжению
        /// </summary>
        [Settings("VoltageRatio")]
        VoltageRatio = 2,

        /// <summary>
        /// Номинальное напряжение
        /// </summary>
        [Settings("VoltageNominal")]
        VoltageNominal = 3,

        /// <summary>
        /// Номинальный ток
        /// </summary>
        [Settings("CurrentNominal")]
        CurrentNominal = 4,

        /// <summary>
        /// Номинальная частота
        /// </summary>
        [Settings("FrequencyNominal")]
        FrequencyNominal = 5,

        /// <summary>
        /// Максимальный ток
        /// </summary>
        [Settings("CurrentMaximum")]
        CurrentMaximum = 6,

        /// <summary>
        /// Напряжение согласования
        /// </summary>
        [Settings("VoltageMatched")]
        VoltageMatched = 7,

        /// <summary>
        /// Модель счетчика
        /// </summary>
        [Settings("MeterModel")]
        MeterModel = 10,

        /// <summary>
        /// Группа коммутационных аппаратов
        /// </summary>
        [Settings("RelayLoadExist")]
        RelayLoadExist = 11,

        /// <summary>
        /// Постоянная измерений активной электроэнергии
        /// </summary>
        [Settings("ActiveEnergyPulseConst")]
        ActiveEnergyPulseConst = 12,

        /// <summary>
        /// Постоянная измерений реактивной электроэнергии
        /// </summary>
        [Settings("ReactiveEnergyPulseConst")]
        ReactiveEnergyPulseConst = 13,

        /// <summary>
        /// Версия модификации ПО
        /// </summary>
        [Settings("VersionModification")]
        VersionModification = 14
    }
}
