/*
 * Holds the immutable per-meter result of the device meters query, plus the list type that forms
 * that query's response. Any section DTO may be null when the meter lacks that data; in
 * DeviceMetersDataHandler, State is always null and the meter's state reaches clients through Time
 * instead.
 */
using System.Collections.Generic;
using Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    /// <summary>
    /// Every section is set once through the constructor, and a null section means that data was
    /// not available for the meter.
    /// </summary>
    public class MeterDataModel
    {
        public MeterDataModel(
            int id,
            string serial,
            string externalId,
            MeterStateDto state,
            MeterInstantValuesDto instants,
            MeterEnergyDto energy,
            MeterTimeDto time,
            MeterLoadControlDto loadControl,
            MeterTariffScheduleDto tariffSchedule,
            MeterPassportDto passport)
        {
            Id = id;
            Serial = serial;
            State = state;
            Instants = instants;
            Energy = energy;
            Time = time;
            LoadControl = loadControl;
            TariffSchedule = tariffSchedule;
            Passport = passport;
            ExternalId = externalId;
        }

        public int Id { get; }

        public string Serial { get; }

        /// <summary>
        /// This is the owning device's external id, copied onto each meter so the meter can be
        /// matched to its device.
        /// </summary>
        public string ExternalId { get; }

        public MeterStateDto State { get; }

        public MeterInstantValuesDto Instants { get; }

        public MeterEnergyDto Energy { get; }

        public MeterTimeDto Time { get; }

        public MeterLoadControlDto LoadControl { get; }

        public MeterTariffScheduleDto TariffSchedule { get; }

        public MeterPassportDto Passport { get; }
    }

    /// <summary>
    /// Plain list subclass, so it can serve as a distinct MediatR response type.
    /// </summary>
    public class DeviceMetersDataModel : List<MeterDataModel>
    {
    }
}
