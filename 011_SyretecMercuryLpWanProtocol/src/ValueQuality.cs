using Syretec.Types;

namespace Syretec.Mercury.LpWan.Protocol
{
    /// <summary>
    /// Биты качества значения
    /// </summary>
    public enum ValueQuality
    {
        /// <summary>
        /// Доступно
        /// </summary>
        [Settings("Good")]
		Good = 0x00,

        /// <summary>
        /// Значение за неполный период
        /// </summary>
        [Settings("GoodPeriodIncomplete")]
		GoodPeriodIncomplete = 0x01,

        /// <summary>
        /// Был сдвиг времени в прибор (значение за прерванный период)
        /// </summary>
        [Settings("GoodPeriodTimeShift")]
        GoodPeriodTimeShift = 0x02,

        /// <summary>
        /// Коррекция времени в приборе (значение за сокращённый период)
        /// </summary>
        [Settings("GoodPeriodTimeSet")]
        GoodPeriodTimeSet = 0x03,

        /// <summary>
        /// Пришло время сезонного перехода (значение за продленный/сокращенный период)
        /// </summary>
        [Settings("GoodPeriodDstOnOff")]
        GoodPeriodDstOnOff = 0x04,

        /// <summary>
        /// Перезагрузка прибора было за время интервала
        /// </summary>
        [Settings("GoodPeriodMeterOnOff")]
        GoodPeriodMeterOnOff = 0x05,

        /// <summary>
        /// Не определен: Прибор первый раз опрашивается (попытка получить значение за пустой/прерванный период) 
        /// </summary>
        [Settings("Uncertain")]
        Uncertain = 0x40,

        /// <summary>
        /// Недоступно: Архивное значение не найдено(обращение к несуществующему архиву)
        /// </summary>
        [Settings("Bad")]
        Bad = 0x80,

        /// <summary>
        /// Истинные часы отсутствуют
        /// </summary>
        [Settings("BadTimeInaccurate")]
        BadTimeInaccurate = 0x81        
    }
}
