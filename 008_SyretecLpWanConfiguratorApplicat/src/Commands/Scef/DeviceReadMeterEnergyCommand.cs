/*
 * Loads a meter's energy readings into connection storage for a requested time slice, and reads
 * from the device only what storage lacks. Handle validates the device id and meter number, then
 * maps the slice to one or more loads: the running total since reset, the month or day archive
 * entry at a period start, or both. An archive load needs the meter's passport to choose the
 * archive number, and first fetches it through the mediator when storage has none. Every device
 * read goes through the inherited DoActionAsync, and each successful result is written to storage
 * at once, so loads finished before a later one throws stay stored.
 */
using Device = Syretec.LpWan.Configurator.Domain.Scef.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.Channels.Nidd;
using Microsoft.Extensions.Options;
using Syretec.LpWan.Configurator.Options;
using Syretec.Types.Log;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.Types;
using Syretec.LpWan.Configurator.Validation;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Exceptions.Scef;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.ValueObjects;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    #region DeviceReadMeterEnergyCommand
    public class DeviceReadMeterEnergyCommand : IRequest
    {
        public DeviceReadMeterEnergyModel Model { get; set; }
    }

    public class DeviceReadMeterEnergyModel
    {
        public int DeviceId { get; set; }

        public byte MeterId { get; set; }

        public MeterEnergySlices Slice { get; set; }
        /// <summary>
        /// Unix time in seconds. Only BeginOfDay and BeginOfMonth read it, and they throw
        /// ArgumentNullException when it is missing; every other slice ignores it.
        /// </summary>
        public int? Date { get; set; }

        /// <summary>
        /// Affects only the total since reset: when true and storage already holds that meter's
        /// energy, the device is not asked again. Archive loads check storage first whatever this
        /// flag says.
        /// </summary>
        public bool UseLocalData { get; set; }
    }

    public class DeviceReadMeterEnergyHandler : DeviceReadCommand, IRequestHandler<DeviceReadMeterEnergyCommand>
    {
        /// <summary>
        /// Used only to send DeviceReadMeterPassportCommand when a meter's passport has not been
        /// loaded yet.
        /// </summary>
        readonly IMediator _mediator;

        public DeviceReadMeterEnergyHandler(IConnectionStorage connectionStorage,
            IDeviceProxyServiceFactory deviceProxyServiceFactory,
            INotificationsListenerService notificationsListenerService,
            IOptions<ConnectionOptions> connectionOptions,
            ILog log,
            IMediator mediator)
            :base(
                 connectionStorage,
                deviceProxyServiceFactory,notificationsListenerService,
                connectionOptions,
                log)
        {
            this._mediator = mediator;
        }


        public async Task<Unit> Handle(DeviceReadMeterEnergyCommand r, System.Threading.CancellationToken cancellationToken)
        {
            int deviceId = r.Model.DeviceId;
            byte meterNumber = r.Model.MeterId;

            // All validation errors are thrown together as one ValidationException before any
            // device traffic; Validate also yields the device used by every later load.
            ValidationResult vr = Validate(deviceId, meterNumber, out Device externalDevice);

            if (vr.HasErrors())
            {
                throw new Exceptions.ValidationException(vr);
            }

            // FromReset needs only the running total, so it returns at once. The checks below all
            // compare the same value, so at most one of them runs.
            if (r.Model.Slice == MeterEnergySlices.FromReset)
            {
                await EnshureEnergyFromResetLoaded(externalDevice, meterNumber, r.Model.UseLocalData);
                return Unit.Value;
            }

            // CurrentYear, CurrentMonth and CurrentDay each load the total since reset and then
            // the archive entry at the period start; for the year this is the month archive at the
            // first day of the current local year.
            if (r.Model.Slice == MeterEnergySlices.CurrentYear)
            {
                await EnshureEnergyFromResetLoaded(externalDevice, meterNumber, r.Model.UseLocalData);
                DateTime yearBegin = new DateTime(DateTime.Today.Year, 1, 1);
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, yearBegin, MeterEnergyArchives.Month);
            }

            if (r.Model.Slice == MeterEnergySlices.BeginOfCurrentYear)
            {
                DateTime yearBegin = new DateTime(DateTime.Today.Year, 1, 1);
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, yearBegin, MeterEnergyArchives.Month);
            }

            // PreviousYear loads the month archive entry at the start of the previous year and
            // then the one at the start of this year; each comes from storage when present.
            if (r.Model.Slice == MeterEnergySlices.PreviousYear)
            {
                DateTime previousYearBegin = new DateTime(DateTime.Today.Year - 1, 1, 1);
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, previousYearBegin, MeterEnergyArchives.Month);
                DateTime yearBegin = new DateTime(DateTime.Today.Year, 1, 1);
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, yearBegin, MeterEnergyArchives.Month);
            }

            // The BeginOf slices load only the single archive entry at the period start, with no
            // read of the total since reset.
            if (r.Model.Slice == MeterEnergySlices.BeginOfPreviousYear)
            {
                DateTime previousYearBegin = new DateTime(DateTime.Today.Year - 1, 1, 1);
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, previousYearBegin, MeterEnergyArchives.Month);
            }

            if (r.Model.Slice == MeterEnergySlices.CurrentMonth)
            {
                await EnshureEnergyFromResetLoaded(externalDevice, meterNumber, r.Model.UseLocalData);
                // Built from the local date with the day set to 1, so the month archive is looked
                // up at midnight on the first of this month.
                DateTime monthBegin = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, monthBegin, MeterEnergyArchives.Month);
            }

            if (r.Model.Slice == MeterEnergySlices.BeginOfCurrentMonth)
            {
                DateTime monthBegin = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, monthBegin, MeterEnergyArchives.Month);
            }

            if (r.Model.Slice == MeterEnergySlices.CurrentDay)
            {
                await EnshureEnergyFromResetLoaded(externalDevice, meterNumber, r.Model.UseLocalData);
                // DateTime.Today is local midnight with no time part, so the day archive entry for
                // the current day is the one requested.
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, DateTime.Today, MeterEnergyArchives.Day);
            }

            if (r.Model.Slice == MeterEnergySlices.BeginOfCurrentDay)
            {
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, DateTime.Today, MeterEnergyArchives.Day);
            }

            if (r.Model.Slice == MeterEnergySlices.PreviousDay)
            {
                // Loads the entry for yesterday's local midnight before today's.
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, DateTime.Today.AddDays(-1), MeterEnergyArchives.Day);
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, DateTime.Today, MeterEnergyArchives.Day);
            }

            if (r.Model.Slice == MeterEnergySlices.BeginOfPreviousDay)
            {
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, DateTime.Today.AddDays(-1), MeterEnergyArchives.Day);
            }

            if (r.Model.Slice == MeterEnergySlices.BeginOfDay)
            {
                if (!r.Model.Date.HasValue)
                {
                    throw new ArgumentNullException(nameof(r.Model.Date));
                }

                // The Unix seconds become a UTC DateTime and are passed unchanged, so any time of
                // day stays in the requested range; the slices above use local DateTime.Today
                // instead.
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, DateTimeOffset.FromUnixTimeSeconds(r.Model.Date.Value).UtcDateTime, MeterEnergyArchives.Day);
            }

            if (r.Model.Slice == MeterEnergySlices.BeginOfMonth)
            {
                if (!r.Model.Date.HasValue)
                {
                    throw new ArgumentNullException(nameof(r.Model.Date));
                }

                DateTime date = DateTimeOffset.FromUnixTimeSeconds(r.Model.Date.Value).UtcDateTime;
                // Moves back to the first of the month while keeping the time of day: a Date on
                // day 17 gives AddDays(1 - 17), which is AddDays(-16), landing on day 1.
                await EnshureArchiveEnergyLoaded(externalDevice, meterNumber, date.AddDays(1 - date.Day), MeterEnergyArchives.Month);
            }

            return Unit.Value;
        }

        #region EnshureEnergyFromResetLoaded()
        async Task EnshureEnergyFromResetLoaded(Device externalDevice, byte meterNumber, bool useLocalData)
        {
            // With useLocalData false this check is skipped and the device is always read; with it
            // true, a stored Energy value means no read at all.
            if (useLocalData && this._connectionStorage.GetMetersData(externalDevice.ExternalId).FirstOrDefault(md => md.Id == meterNumber).Energy != null)
            {
                return;
            }

            await this.DoActionAsync(
                async (ds, dv) =>
                {
                    DeviceProxyMeterReadEnergyResult proxyResult = await ds.ReadMeterEnergyAsync(dv, meterNumber);

                    if (!proxyResult.IsOk)
                    {
                        // On a failed read nothing is stored, and the exception ends the whole
                        // Handle call.
                        throw new MeterDataReadException($"Energy from reset read error: {proxyResult.ErrorMessage}");
                    }

                    // Stores the serial, the meter's own timestamp and the values for this meter
                    // under the device's external id.
                    this._connectionStorage.UpdateMeterEnergy(externalDevice.ExternalId, meterNumber, proxyResult.Serial, proxyResult.DateMeter.Value, proxyResult.Values);

                }, externalDevice);
        }
        #endregion


        #region EnshureArchiveEnergyLoaded()
        /// <summary>
        /// Makes sure storage holds the month or day archive entry for the meter at exactly the
        /// given date. It reads from the device only when storage returns nothing for that
        /// single-date range.
        /// </summary>
        async Task EnshureArchiveEnergyLoaded(Device externalDevice, byte meterNumber, DateTime date, 
            MeterEnergyArchives archive)
        {
            string externalId = externalDevice.ExternalId;
            int deviceId = externalDevice.Id;

            byte meterId = meterNumber;
            MeterData data = this._connectionStorage.GetMetersData(externalId).FirstOrDefault(md => md.Id == meterNumber);

            // Without a passport the archive number is unknown, so the passport command is sent
            // through the mediator. Its handler stores the passport, and storage is read again to
            // pick it up.
            if (data.Passport == null)
            {
                DeviceReadMeterPassportModel m = new DeviceReadMeterPassportModel { DeviceId = deviceId, MeterId = meterId };
                await this._mediator.Send(new DeviceReadMeterPassportCommand { Model = m });
                data = this._connectionStorage.GetMetersData(externalId).FirstOrDefault(md => md.Id == meterId);
            }

            // The archive kind decides which passport lookup supplies the archive number for the
            // device request.
            byte? passportNumber = archive == MeterEnergyArchives.Month ? data.Passport.FindMonthEnergyArchiveNumber() : data.Passport.FindDayEnergyArchiveNumber();

            if (!passportNumber.HasValue)
            {
                // Thrown when the passport lists no archive of the requested kind; no device read
                // is attempted.
                throw new Exception($"Energy archive not found in passport");
            }

            DateRange dr = new DateRange(date, date);

            IEnumerable<MeterArchiveValue> storageResult = archive == MeterEnergyArchives.Month ? _connectionStorage.GetMeterEnergyMonthArchive(externalId, meterNumber, dr) : _connectionStorage.GetMeterEnergyDayArchive(externalId, meterId, dr);

            // Any stored value in the range counts as loaded, so the device is not queried again
            // for that date.
            if (!storageResult.Any())
            {
                await this.DoActionAsync(
                    async (ds, dv) =>
                    {
                        // Requests the same single-date range, passing 1 and the archive number
                        // taken from the passport.
                        DeviceProxyMeterReadArchiveResult proxyResult = await ds.ReadMeterArchiveAsync(dv, meterId, new DateRange(date, date), 1, passportNumber.Value);

                        if (!proxyResult.IsOk)
                        {
                            throw new MeterDataReadException($"Energy archive read error: {proxyResult.ErrorMessage}");
                        }

                        if (archive == MeterEnergyArchives.Month)
                        {
                            // Each returned value is stored with the current time and the meter's
                            // own timestamp.
                            this._connectionStorage.AddOrUpdateMeterEnergyMonthArchive(externalId, meterId, proxyResult.Values.Select(v => new MeterArchiveValue(DateTimeOffset.Now, proxyResult.DateMeter.Value, v)));
                        }

                        if (archive == MeterEnergyArchives.Day)
                        {
                            this._connectionStorage.AddOrUpdateMeterEnergyDayArchive(externalId, meterId, proxyResult.Values.Select(v => new MeterArchiveValue(DateTimeOffset.Now, proxyResult.DateMeter.Value, v)));
                        }


                    }, externalDevice);
            }
        }
        #endregion
    }

    #endregion
}
