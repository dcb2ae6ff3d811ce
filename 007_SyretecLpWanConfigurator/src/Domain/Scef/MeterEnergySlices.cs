namespace Syretec.LpWan.Configurator.Domain.Scef
{
    /// <summary>
    /// Which energy a meter read or query is about: totals (from reset, at the beginning of a period),
    /// consumption over a period, balances against the start of a period, and plans.
    /// </summary>
    public enum MeterEnergySlices
    {
        FromReset,
        CurrentYear,
        PreviousYear,
        BeginOfCurrentYear,
        BeginOfPreviousYear,
        CurrentMonth,
        BeginOfCurrentMonth,
        BeginOfMonth,
        PeriodMonth,
        CurrentDay,
        PreviousDay,
        BeginOfCurrentDay,
        BeginOfPreviousDay,
        BeginOfDay,
        PeriodDay,
        BalancePp,
        BalanceMp,
        BalanceCm,
        BalanceCd,
        ConsumeMp,
        ConsumeCm,
        ConsumeCd,
        ConsumePlanMp,
        ConsumePlanCd,
        ConsumePrevMp,
        ConsumePrevCd
    }

    /// <summary>The energy archives of a meter.</summary>
    public enum MeterEnergyArchives
    {
        Month,
        Day
    }
}
