/*
 * Answers a request for one meter's energy in a chosen slice. The device is found by numeric id,
 * and the meter is found among the device's meter records by id. A missing device throws, while a
 * missing meter returns a model that carries only the id. BalancePp returns the stored totals. The
 * other Balance slices pass the current totals and an archive snapshot through Substruct; the
 * snapshot is taken at the start of this year or this month, or for today. The Consume and Period
 * slices read archive values, or combine two archive points. The archive helpers throw when no
 * rows exist, and CreateResult wraps the values with the read times and the slice.
 */
using MeterEnergyDto = Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos.MeterEnergyDto;
using Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.ValueObjects;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class MeterEnergyQuery : IRequest<MeterEnergyModel>
    {
        public int DeviceId { get; set; }

        public int MeterId { get; set; }

        /// <summary>
        /// Selects the branch in Handle; a value with no matching branch throws
        /// NotSupportedException.
        /// </summary>
        public MeterEnergySlices Slice { get; set; }

        /// <summary>
        /// Unix seconds, converted as UTC; it is required only by PeriodDay and PeriodMonth and
        /// ignored by every other slice.
        /// </summary>
        public int? Date { get; set; }
    }

    public class MeterEnergyModel
    {
        public MeterEnergyModel(int id, string serial, MeterEnergyDto energy)
        {
            Id = id;
            Energy = energy;
            Serial = serial;
        }

        public int Id { get; private set; }

        public string Serial { get; private set; }

        public MeterEnergyDto Energy { get; private set; }
    }

    /// <summary>
    /// Reads everything through the injected storage; the archive lookups go through the two
    /// OrThrow helpers below.
    /// </summary>
    public class MeterEnergyHandler : IRequestHandler<MeterEnergyQuery, MeterEnergyModel>
    {
        private readonly IConnectionStorage _connectionStorage;

        public MeterEnergyHandler(IConnectionStorage connectionStorage)
        {
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
        }

        /// <summary>
        /// The branches are checked in sequence, and each returns a completed task. Relative slices
        /// take their anchors from local DateTime.Today; Period slices take them from the caller's
        /// UTC date.
        /// </summary>
        public Task<MeterEnergyModel> Handle(MeterEnergyQuery request, CancellationToken cancellationToken)
        {
            var deviceId = request.DeviceId;
            var device = _connectionStorage.GetDevice(deviceId);

            if (device == null)
            {
                throw new Exception($"Device not found (Id = {deviceId})");
            }

            var metersData = _connectionStorage.GetMetersData(device.ExternalId);
            // Matches on the record's Id; if ids repeat, the first record wins.
            var meter = metersData.FirstOrDefault(md => md.Id == request.MeterId);

            if (meter == null)
            {
                // An unknown meter is not an error: the result keeps the requested id, with null
                // serial and null energy.
                return Task.FromResult(new MeterEnergyModel(request.MeterId, null, null));
            }

            // BalancePp returns the stored totals as they are; a meter whose energy was not read
            // yet has none in its model.
            if (request.Slice == MeterEnergySlices.BalancePp)
            {
                if (meter.Energy == null)
                {
                    return Task.FromResult(new MeterEnergyModel(request.MeterId, meter.Serial, null));
                }

                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        null,
                        MeterEnergyDto.ValuesDataDto.FromInstantValues(meter.Energy.Values)));
            }

            // This branch uses the current totals together with the month-archive record for
            // January 1 of the current year.
            if (request.Slice == MeterEnergySlices.BalanceMp)
            {
                // The meter id is cast to byte for the archive API; in the default unchecked
                // context an id of 300 becomes 44.
                var monthValues = GetMonthArchiveOrThrow(
                    device.ExternalId,
                    (byte) request.MeterId,
                    new DateTime(DateTime.Today.Year, 1, 1));

                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        null,
                        MeterEnergyDto.ValuesDataDto.FromInstantValues(meter.Energy.Values)
                            .Substruct(MeterEnergyDto.ValuesDataDto.FromArchiveValues(monthValues))));
            }

            // Returns the month-archive record for January 1 of this year as it is.
            if (request.Slice == MeterEnergySlices.ConsumeMp)
            {
                var monthValues = GetMonthArchiveOrThrow(
                    device.ExternalId,
                    (byte) request.MeterId,
                    new DateTime(DateTime.Today.Year, 1, 1));

                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        null,
                        MeterEnergyDto.ValuesDataDto.FromArchiveValues(monthValues)));
            }

            if (request.Slice == MeterEnergySlices.ConsumePlanMp)
            {
                // The previous year's point is fetched first, so when both are missing the error
                // names the earlier date.
                var prevMonthValues = GetMonthArchiveOrThrow(
                    device.ExternalId,
                    (byte) request.MeterId,
                    new DateTime(DateTime.Today.Year - 1, 1, 1));
                var monthValues = GetMonthArchiveOrThrow(
                    device.ExternalId,
                    (byte) request.MeterId,
                    new DateTime(DateTime.Today.Year, 1, 1));

                // The current year's archive values are passed to Substruct with the previous
                // year's values as the argument.
                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        null,
                        MeterEnergyDto.ValuesDataDto.FromArchiveValues(monthValues)
                            .Substruct(MeterEnergyDto.ValuesDataDto.FromArchiveValues(prevMonthValues))));
            }

            // Returns last year's January 1 month-archive record as it is.
            if (request.Slice == MeterEnergySlices.ConsumePrevMp)
            {
                var prevMonthValues = GetMonthArchiveOrThrow(
                    device.ExternalId,
                    (byte) request.MeterId,
                    new DateTime(DateTime.Today.Year - 1, 1, 1));

                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        null,
                        MeterEnergyDto.ValuesDataDto.FromArchiveValues(prevMonthValues)));
            }

            // Same as BalanceMp, but anchored to the first day of the current month.
            if (request.Slice == MeterEnergySlices.BalanceCm)
            {
                var monthValues = GetMonthArchiveOrThrow(
                    device.ExternalId,
                    (byte)request.MeterId,
                    new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1));

                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        null,
                        MeterEnergyDto.ValuesDataDto.FromInstantValues(meter.Energy.Values)
                            .Substruct(MeterEnergyDto.ValuesDataDto.FromArchiveValues(monthValues))));
            }

            // Returns the month-archive record for the first day of the current month.
            if (request.Slice == MeterEnergySlices.ConsumeCm)
            {
                var monthValues = GetMonthArchiveOrThrow(
                    device.ExternalId,
                    (byte)request.MeterId,
                    new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1));

                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        null,
                        MeterEnergyDto.ValuesDataDto.FromArchiveValues(monthValues)));
            }

            // The current totals are combined, through Substruct, with today's day-archive record.
            if (request.Slice == MeterEnergySlices.BalanceCd)
            {
                var dayValues = GetDayArchiveOrThrow(
                    device.ExternalId,
                    (byte)request.MeterId,
                    DateTime.Today);

                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        null,
                        MeterEnergyDto.ValuesDataDto.FromInstantValues(meter.Energy.Values)
                            .Substruct(MeterEnergyDto.ValuesDataDto.FromArchiveValues(dayValues))));
            }

            if (request.Slice == MeterEnergySlices.ConsumeCd)
            {
                var dayValues = GetDayArchiveOrThrow(
                    device.ExternalId,
                    (byte)request.MeterId,
                    DateTime.Today);

                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        null,
                        MeterEnergyDto.ValuesDataDto.FromArchiveValues(dayValues)));
            }

            // Needs both yesterday's and today's day records; either one missing throws, and
            // yesterday is checked first.
            if (request.Slice == MeterEnergySlices.ConsumePlanCd)
            {
                var dayPrevValues = GetDayArchiveOrThrow(
                    device.ExternalId,
                    (byte)request.MeterId,
                    DateTime.Today.AddDays(-1));
                var dayValues = GetDayArchiveOrThrow(
                    device.ExternalId,
                    (byte)request.MeterId,
                    DateTime.Today);

                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        null,
                        MeterEnergyDto.ValuesDataDto.FromArchiveValues(dayValues)
                            .Substruct(MeterEnergyDto.ValuesDataDto.FromArchiveValues(dayPrevValues))));
            }

            // Returns yesterday's day-archive record as it is.
            if (request.Slice == MeterEnergySlices.ConsumePrevCd)
            {
                var dayPrevValues = GetDayArchiveOrThrow(
                    device.ExternalId,
                    (byte)request.MeterId,
                    DateTime.Today.AddDays(-1));

                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        null,
                        MeterEnergyDto.ValuesDataDto.FromArchiveValues(dayPrevValues)));
            }

            // The day is taken from the caller's Unix time rather than from the clock, and that
            // date is also sent back as the spec time.
            if (request.Slice == MeterEnergySlices.PeriodDay)
            {
                if (!request.Date.HasValue)
                {
                    throw new ArgumentNullException(nameof(request.Date));
                }

                // The time of day is kept, so the archive range starts and ends at that exact
                // moment rather than at midnight.
                var date = DateTimeOffset.FromUnixTimeSeconds(request.Date.Value).UtcDateTime;
                var dayValues = GetDayArchiveOrThrow(
                    device.ExternalId,
                    (byte)request.MeterId,
                    date);

                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        date,
                        MeterEnergyDto.ValuesDataDto.FromArchiveValues(dayValues)));
            }

            if (request.Slice == MeterEnergySlices.PeriodMonth)
            {
                if (!request.Date.HasValue)
                {
                    throw new ArgumentNullException(nameof(request.Date));
                }

                var date = DateTimeOffset.FromUnixTimeSeconds(request.Date.Value).UtcDateTime;
                // Moves back to the first of the month while keeping the time of day; for day 17
                // this is AddDays(-16).
                var monthDate = date.AddDays(1 - date.Day);
                var monthValues = GetMonthArchiveOrThrow(
                    device.ExternalId,
                    (byte)request.MeterId,
                    monthDate);

                return Task.FromResult(
                    CreateResult(
                        meter,
                        request.Slice,
                        monthDate,
                        MeterEnergyDto.ValuesDataDto.FromArchiveValues(monthValues)));
            }

            // Enum.GetName returns null for an undefined value, so such a value yields a message
            // with no slice name.
            throw new NotSupportedException($"{Enum.GetName(typeof(MeterEnergySlices), request.Slice)} is not supported");
        }

        /// <summary>
        /// Id and Serial come from the meter record, and both timestamps come from its stored
        /// Energy. The null-conditionals leave those timestamps null when the meter has no stored
        /// energy, as can happen on archive-only slices.
        /// </summary>
        private MeterEnergyModel CreateResult(
            MeterData meterData,
            MeterEnergySlices energySlice,
            DateTime? specTime,
            MeterEnergyDto.ValuesDataDto values)
        {
            return new MeterEnergyModel(
                meterData.Id,
                meterData.Serial,
                new MeterEnergyDto(
                    meterData?.Energy?.DateRead.ToUnixTimeSeconds(),
                    new MeterEnergyDto.ValuesDto(
                        meterData.Energy?.DateMeter.ToUnixTimeSecondsAsUnspecified(),
                        energySlice,
                        values,
                        specTime?.ToUnixTimeSecondsAsUnspecified())));
        }

        /// <summary>
        /// Queries a range whose start and end are the same date, so only the archive point for
        /// that exact date is requested.
        /// </summary>
        private IEnumerable<MeterArchiveValue> GetMonthArchiveOrThrow(
            string externalId,
            byte meterId,
            DateTime date)
        {
            var monthArchiveValues = _connectionStorage.GetMeterEnergyMonthArchive(
                externalId,
                meterId,
                new DateRange(date, date));

            // No rows for the date is treated as a failure: a plain Exception is thrown, and its
            // message includes the date in short date format.
            if (!monthArchiveValues.Any())
            {
                throw new Exception("В месячном архиве не найдены данные за " + date.ToShortDateString());
            }

            return monthArchiveValues;
        }

        /// <summary>
        /// Mirrors GetMonthArchiveOrThrow but reads the day archive; it also throws when the single
        /// requested date has no rows.
        /// </summary>
        private IEnumerable<MeterArchiveValue> GetDayArchiveOrThrow(
            string externalId,
            byte meterId,
            DateTime date)
        {
            var monthArchiveValues = _connectionStorage.GetMeterEnergyDayArchive(
                externalId,
                meterId,
                new DateRange(date, date));

            // The failure message here refers to the day archive and includes the missing date in
            // short date format.
            if (!monthArchiveValues.Any())
            {
                throw new Exception("В дневном архиве не найдены данные за " + date.ToShortDateString());
            }

            return monthArchiveValues;
        }
    }
}
