/*
 * Builds the full per-meter picture for one device. The device is looked up by its numeric id, and
 * the call throws if it is missing. All meter records are then loaded under the device's external
 * id, and each record is mapped into a MeterDataModel. Each section of a record goes through its
 * own private converter, and each converter returns null for a missing source section, so a meter
 * can appear with some sections empty. Read timestamps use ToUnixTimeSeconds, while meter-side
 * timestamps use ToUnixTimeSecondsAsUnspecified. The work runs synchronously and is returned as an
 * already completed task.
 */
using MeterLoadStateDto = Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos.MeterLoadStateDto;
using MeterPowerLimitDto = Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos.MeterPowerLimitDto;
using MeterEnergyDto = Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos.MeterEnergyDto;
using MeterPassportDto = Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos.MeterPassportDto;
using MeterTariffScheduleDto = Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos.MeterTariffScheduleDto;
using Syretec.LpWan.Configurator.Repository.Scef;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos;
using Syretec.LpWan.Configurator.Domain.Scef;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    /// <summary>
    /// Holds only the injected storage, so every query reads current data from it.
    /// </summary>
    public class DeviceMetersDataHandler : IRequestHandler<DeviceMetersDataQuery, DeviceMetersDataModel>
    {
        private readonly IConnectionStorage _connectionStorage;

        public DeviceMetersDataHandler(IConnectionStorage connectionStorage)
        {
            // Fails at construction rather than on the first query when no storage is supplied.
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
        }

        /// <summary>
        /// The cancellation token is not consulted; the whole mapping runs before the task is
        /// returned.
        /// </summary>
        public Task<DeviceMetersDataModel> Handle(DeviceMetersDataQuery request, CancellationToken cancellationToken)
        {
            var id = request.DeviceId;
            var device = _connectionStorage.GetDevice(id);

            // A missing device is an error, not an empty list: the call throws a plain Exception
            // that carries the requested id.
            if (device == null)
            {
                throw new Exception($"Device not found (Id = {id})");
            }

            // Meter records are keyed by the device's external id rather than the request id, so
            // the device lookup must succeed first.
            var metersData = _connectionStorage.GetMetersData(device.ExternalId);

            var result = new DeviceMetersDataModel();
            // The state argument is passed as null; the meter's State record feeds the Time
            // section through ConvertState2TimeDto instead. Every meter record produces exactly
            // one model, so an empty storage result yields an empty list.
            result.AddRange(metersData.Select(md => new MeterDataModel(
                md.Id,
                md.Serial,
                device.ExternalId,
                null,
                ConvertInstants2Dto(md.Instants),
                ConvertEnergy2Dto(md.Energy),
                ConvertState2TimeDto(md.State),
                ConvertLoadControl2Dto(md.LoadState, md.PowerLimit),
                ConvertTariffSchedule2Dto(md.TariffSchdule),
                ConvertMeterPassport2Dto(md.Passport))));

            return Task.FromResult(result);
        }

        /// <summary>
        /// Returns null when the meter has no instant readings; otherwise it pairs the read time
        /// with the meter-clock time and the converted values.
        /// </summary>
        private MeterInstantValuesDto ConvertInstants2Dto(MeterInstants instants)
        {
            if (instants == null)
            {
                return null;
            }

            return new MeterInstantValuesDto(
                instants.DateRead.ToUnixTimeSeconds(),
                new MeterInstantValuesDto.ValuesDto(
                    instants.DateMeter.ToUnixTimeSecondsAsUnspecified(),
                    MeterInstantValuesDto.ValuesDataDto.FromInstantValues(instants.Values)));
        }

        private MeterEnergyDto ConvertEnergy2Dto(MeterEnergy energy)
        {
            if (energy == null)
            {
                return null;
            }

            // Stored energy is always labelled as the BalancePp slice with no period time, because
            // these are the totals exactly as read.
            return new MeterEnergyDto(
                energy.DateRead.ToUnixTimeSeconds(),
                new MeterEnergyDto.ValuesDto(
                    energy.DateMeter.ToUnixTimeSecondsAsUnspecified(),
                    Domain.Scef.MeterEnergySlices.BalancePp,
                    MeterEnergyDto.ValuesDataDto.FromInstantValues(energy.Values),
                    null));
        }

        private MeterTimeDto ConvertState2TimeDto(MeterState state)
        {
            if (state == null)
            {
                return null;
            }

            // The DTO's first timestamp comes from DateReadStart, and the second from DateRead.
            var dateRead = state.DateReadStart.ToUnixTimeSeconds();
            var dateLastRead = state.DateRead.ToUnixTimeSeconds();
            var dateMeter = state.DateMeter.ToUnixTimeSecondsAsUnspecified();
            // A LastSyncTime left at default(DateTime) means no sync was recorded, so it is sent
            // as null rather than converted.
            var lastSync = state.Value.LastSyncTime == default(DateTime)
                ? new long?()
                : state.Value.LastSyncTime.ToUnixTimeSecondsAsUnspecified();

            return new MeterTimeDto(dateRead, dateLastRead, dateMeter, lastSync, state.Value.TimeSyncType);
        }

        private MeterLoadControlDto ConvertLoadControl2Dto(MeterLoadState loadState, MeterPowerLimit powerLimit)
        {
            // Unlike the other converters, this one always returns a container; each half is null
            // on its own when its source record is missing.
            return new MeterLoadControlDto(
                loadState == null
                    ? null
                    : new MeterLoadStateDto(
                        loadState.DateRead.ToUnixTimeSeconds(),
                        loadState.DateMeter.ToUnixTimeSecondsAsUnspecified(),
                        loadState.Value),
                powerLimit == null
                    ? null
                    : new MeterPowerLimitDto(
                        powerLimit.DateRead.ToUnixTimeSeconds(),
                        powerLimit.DateMeter.ToUnixTimeSecondsAsUnspecified(),
                        powerLimit.Value,
                        powerLimit.Duration));
        }

        private MeterTariffScheduleDto ConvertTariffSchedule2Dto(MeterTariffSchedule tariffSchedule)
        {
            if (tariffSchedule == null)
            {
                return null;
            }

            // Both timestamps are converted here, and the schedule contents are mapped by the
            // DTO's own factory.
            return new MeterTariffScheduleDto(
                tariffSchedule.DateRead.ToUnixTimeSeconds(),
                tariffSchedule.DateMeter.ToUnixTimeSecondsAsUnspecified(),
                MeterTariffScheduleDto.ValueDto.FromMeterTariffSchedule(tariffSchedule));
        }

        private MeterPassportDto ConvertMeterPassport2Dto(MeterPassport passport)
        {
            if (passport == null)
            {
                return null;
            }

            // A passport that is present is mapped entirely by MeterPassportDto.FromPassport.
            return MeterPassportDto.FromPassport(passport);
        }
    }
}
