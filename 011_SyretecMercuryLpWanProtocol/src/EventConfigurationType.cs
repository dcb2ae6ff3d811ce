/*
 * Codes for configuration-change events, with explicit values 0 to 68 and no gaps, so CorrectTime
 * 68 is the highest and an appended member needs its own explicit value, since a repeated value
 * would make two members compare equal. Each Settings label is an English phrase rather than the
 * member name, so renaming a member leaves its label unchanged. The members fall into runs:
 * interfaces and time, tariff schedule, billing and display, passwords, ratios and limits,
 * thresholds, journal and profile clears, and security keys.
 */
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Изменение конфигурации
    /// </summary>
    public enum EventConfigurationType
    {
        /// <summary>
        /// None is 0, the value an unset field of this type holds.
        /// </summary>
        [Settings("None")]

        None = 0,

        /// <summary>
        /// Изменение адреса или скорости обмена RS-485-1
        /// </summary>

        [Settings("Change of address or baud rate RS-485-1")]
        ChangeAddressBaudLine1 = 1,



        /// <summary>
        /// Изменение адреса или скорости обмена RS-485-2
        /// </summary>

        [Settings("Change of address or baud rate RS-485-2")]
        ChangeAddressBaudLine2 = 2,



        /// <summary>
        /// Установка времени
        /// </summary>

        [Settings("Set time")]
        SetTime = 3,



        /// <summary>
        /// Изменение настроек перехода на летнее/зимнее время
        /// </summary>

        [Settings("Changing daylight saving time settings")]
        ChangeDstParams = 4,



        /// <summary>
        /// Изменение расписания тарифов - сезоны
        /// </summary>

        [Settings("Changing tariff schedule seasons")]
        ChangeSeasonsTariffSchedule = 5,



        /// <summary>
        /// Изменение расписания тарифов - недели
        /// </summary>

        [Settings("Changing tariff schedule weeks")]
        ChangeWeeksTariffSchedule = 6,



        /// <summary>
        /// Изменение расписания тарифов - тарифы по дням
        /// </summary>

        [Settings("Changing tariff schedule days")]
        ChangeDaysTariffSchedule = 7,



        /// <summary>
        /// Изменение расписания тарифов - дата активации
        /// </summary>

        [Settings("Changing tariff schedule activation date")]
        ChangeActivateTariffSchedule = 8,


        /// <summary>
        /// Активация расписания тарифов
        /// </summary>

        [Settings("Activation of the tariff schedule")]
        ActivateTariffSchedule = 9,


        /// <summary>
        /// 10 changes the billing day or hour; from here to 68, the Settings label is the only
        /// description of each code.
        /// </summary>
        [Settings("Change billing day/hour")]
        ChangeBillingParams = 10,


        [Settings("Change display mode (parameters)")]
        ChangeLcsParams = 11,



        /// <summary>
        /// 11 and 12 both concern the display mode: 11 its parameters and 12 its automatic
        /// switching.
        /// </summary>
        [Settings("Change display mode (auto switch)")]
        ChangeLcdAutoSwitch = 12,


        /// <summary>
        /// 13 and 14 change the read and write passwords, labelled low and high security.
        /// </summary>
        [Settings("Change password low security (read)")]
        ChangeReadPassword = 13,


        [Settings("Change password high security (write)")]
        ChangeWritePassword = 14,


        [Settings("Change in metering point data")]
        ChangeMeteringPoint = 15,


        /// <summary>
        /// 16 and 17 change the current and voltage transformation ratios.
        /// </summary>
        [Settings("Current transformation ratio change")]
        ChangeCurrentRatio = 16,


        [Settings("Voltage transformation ratio change")]
        ChangeVoltageRatio = 17,


        [Settings("Changing line parameters to calculate losses in power lines")]
        ChangeLossLineParams = 18,


        /// <summary>
        /// 19 to 23 change the power limit value and the time intervals tied to the power limit,
        /// maximum current, maximum voltage and magnetic field.
        /// </summary>
        [Settings("Change power limit")]
        ChangePowerLimitValue = 19,


        [Settings("Change power limit time interval")]
        ChangePowerLimitTime = 20,


        [Settings("Change shutdown time interval to exceed the maximum current")]
        ChangeCurrentMaxTime = 21,


        [Settings("Change maximum voltage shutdown time interval")]
        ChangeVoltageMaxTime = 22,


        [Settings("Change magnetic field time interval")]
        ChangeMagneticTime = 23,


        /// <summary>
        /// 24 to 28 change detection thresholds for a supply break, over-voltage, voltage dip,
        /// tangent excess and voltage asymmetry.
        /// </summary>
        [Settings("Change threshold to fix the break in the power supply")]
        ChangePowerSupplyThreshold = 24,


        [Settings("Change threshold for fixing the over voltage")]
        ChangeVoltageMaxThreshold = 25,


        [Settings("Change threshold for fixing voltage dip")]
        ChangeVoltageMinThreshold = 26,


        [Settings("Change threshold for fixing the excess of the tangent")]
        ChangeTangentMaxThreshold = 27,


        [Settings("Change threshold for fixing the stress asymmetry factor")]
        ChangeVoltageUnbalanceThreshold = 28,


        [Settings("Change matched voltage")]
        ChangeVoltageMatched = 29,


        [Settings("Change peak power integration interval")]
        ChangePowerMaxInterval = 30,


        /// <summary>
        /// 31 and 32 change the capture periods of profiles 1 and 2.
        /// </summary>
        [Settings("Changing profile capture period 1")]
        ChangeProfilePeriod1 = 31,


        [Settings("Changing profile capture period 2")]
        ChangeProfilePeriod2 = 32,


        [Settings("Change LCD backlight mode")]
        ChangeLcdBackLight = 33,


        [Settings("Change telemetry mode")]
        ChangeTelemetryMode = 34,


        /// <summary>
        /// 35 to 45 each clear one journal, in this order: monthly, daily, voltage, current,
        /// on/off, external influences, connection, unauthorized access, supply quality, tangent
        /// and inputs/outputs.
        /// </summary>
        [Settings("Clear monthly journal")]
        ClearJournalMonth = 35,


        [Settings("Clear daily journal")]
        ClearJournalDay = 36,


        [Settings("Clear voltage journal")]
        ClearJournalVoltage = 37,


        [Settings("Clear current journal")]
        ClearJournalCurrent = 38,


        [Settings("Clear on/off journal")]
        ClearJournalOnOff = 39,


        [Settings("Clear external influences journal")]
        ClearJournalExternal = 40,


        [Settings("Clear connection journal")]
        ClearJournalConnect = 41,


        [Settings("Clear unauthorized access journal")]
        ClearJournalUnAuthAccess = 42,


        [Settings("Clear power supply quality journal")]
        ClearJournalQuality = 43,


        [Settings("Clear tangent journal")]
        ClearJournalTangent = 44,


        [Settings("Clear inputs/outputs journal")]
        ClearJournalInOut = 45,


        /// <summary>
        /// 46 to 48 clear profiles 1 to 3.
        /// </summary>
        [Settings("Clear profile 1")]
        ClearProfile1 = 46,


        [Settings("Clear profile 2")]
        ClearProfile2 = 47,


        [Settings("Clear profile 3")]
        ClearProfile3 = 48,


        [Settings("Change special days table")]
        ChangeSpecialDays = 49,


        [Settings("Change relay control mode")]
        ChangeRelayControlMode = 50,


        /// <summary>
        /// 51 fixes values into the monthly journal rather than changing a setting.
        /// </summary>
        [Settings("Fix values in the monthly journal")]
        FixMonthValues = 51,



        [Settings("Change initiative mode")]
        ChangeInitiativeMode = 52,



        /// <summary>
        /// 53 to 58 change keys: unicast and broadcast encryption keys for low privacy, then for
        /// high privacy, followed by the high-privacy authentication key and the master key.
        /// </summary>
        [Settings("Change unicast encryption key for low privacy")]
        ChangeKeyUnicastLow = 53,



        [Settings("Change broadcast encryption key for low privacy")]
        ChangeKeyBroadcastLow = 54,



        [Settings("Change unicast encryption key for high privacy")]
        ChangeKeyUnicastHigh = 55,



        [Settings("Change broadcast encryption key for high privacy")]
        ChangeKeyBroadcastHigh = 56,



        [Settings("Change authentication key for high privacy")]
        ChangeKeyAuthHigh = 57,



        [Settings("Change master key")]
        ChangeKeyMaster = 58,



        /// <summary>
        /// 59 and 60 set the security level for low and high privacy.
        /// </summary>
        [Settings("Change security level for low privacy")]
        ChangeSecurityLow = 59,



        [Settings("Change security level for high privacy")]
        ChangeSecurityHigh = 60,

        [Settings("Change number of the remote display")]
        ChangeRemoteDisplayNumber = 61,

        [Settings("Change metering mode of active energy")]
        ChangeMeteringEnergy = 62,

        /// <summary>
        /// 63 sets the time from GPS/GLONASS, as distinct from 3, a plain time setting, and 68, a
        /// time correction.
        /// </summary>
        [Settings("Time setting GPS/GLONASS")]
        SetTimeGps = 63,

        [Settings("Change break mode on breakage of neutral")]
        ChangeNeutralBreakMode = 64,

        /// <summary>
        /// 65 records a software update.
        /// </summary>
        [Settings("Software update")]
        UpdateSoft = 65,

        [Settings("Change current unbalance shutdown mode")]
        ChangeCurrentUnbalanceOffMode = 66,

        [Settings("Change temperature shutdown mode")]
        ChangeTemperOffMode = 67,

        [Settings("Time correction")]
        CorrectTime = 68
    }
}
