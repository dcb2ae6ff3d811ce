/*
 * Fills gaps in the cached half-hour power profile archive of one meter. After the device and
 * meter are validated, it makes sure the cached meter entry has a passport, sending a passport
 * read through the mediator if it lacks one, and takes the power profile archive number from that
 * passport. It then steps through the requested period in 30-minute slots and groups runs of slots
 * with no stored value into ranges of at most 50 slots. Each range is read from the device and the
 * returned values are written back to the connection storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syretec.Channels.Nidd;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Exceptions.Scef;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.ValueObjects;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types.Log;
using MediatR;
using Microsoft.Extensions.Options;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{

    public class DeviceReadMeterPowerProfileHandler : DeviceReadCommand,
                                                        IRequestHandler<DeviceReadMeterPowerProfileCommand>

    {

        private readonly IMediator _mediator;

        public DeviceReadMeterPowerProfileHandler(IConnectionStorage connectionStorage, IDeviceProxyServiceFactory deviceProxyServiceFactory, INotificationsListenerService notificationsListenerService, IOptions<ConnectionOptions> connectionOptions, ILog log, IMediator mediator)
            : base(connectionStorage, deviceProxyServiceFactory, notificationsListenerService, connectionOptions, log)
        {
            _mediator = mediator;
        }

        public async Task<Unit> Handle(DeviceReadMeterPowerProfileCommand r, CancellationToken cancellationToken)
        {
            var deviceId = r.Model.DeviceId;
            var meterId = r.Model.MeterId;

            var validation = Validate(deviceId, meterId, out var externalDevice);
            if (validation.HasErrors())
            {
                throw new ValidationException(validation);
            }

            var externalId = externalDevice.ExternalId;
            var meterNumber = meterId;

            var meterData = _connectionStorage.GetMetersData(externalId).FirstOrDefault(md => md.Id == meterNumber);

            // The archive number comes from the passport, so a missing passport is read first and
            // the cache is queried again to pick up the entry that read stored.
            if (meterData.Passport == null)
            {
                await _mediator.Send(new DeviceReadMeterPassportCommand { Model = new DeviceReadMeterPassportModel { DeviceId = deviceId, MeterId = meterNumber } });
                meterData = _connectionStorage.GetMetersData(externalId).FirstOrDefault(md => md.Id == meterNumber);
            }

            var powerProfileArchiveNumber = meterData.Passport.FindPowerProfileArchiveNumber();

            if (!powerProfileArchiveNumber.HasValue) throw new Exception("Power profile archive not found in passport");

            var archiveType = powerProfileArchiveNumber.Value;

            // DateFrom and DateTo are Unix seconds converted to UTC; the loop below treats to as
            // inclusive.
            var from = DateTimeOffset.FromUnixTimeSeconds(r.Model.DateFrom).UtcDateTime;
            var to = DateTimeOffset.FromUnixTimeSeconds(r.Model.DateTo).UtcDateTime;

            var saveData = _connectionStorage.GetMeterPowerProfileArchive(externalId, meterNumber, new DateRange(from, to));
            // A slot counts as stored only if its time equals one of these exactly, so stored
            // times off the 30-minute grid that starts at from never match.
            var saveDataSet = new HashSet<DateTime>(saveData.Select(v => v.Value.Time).Distinct());

            // Example with from 00:00, to 02:00 and only 01:00 stored: 00:00 opens a run, 00:30
            // extends it, 01:00 closes it as 00:00–00:30, 01:30 opens another run, 02:00 extends
            // it, and the check after the loop adds 01:30–02:00.
            var datetime = from;
            var rangesToRead = new List<DateRange>();
            DateTime? periodStart = null;
            byte len = 0;
            while (datetime <= to)
            {
                if (!saveDataSet.Contains(datetime))
                {
                    if (periodStart == null)
                    {
                        periodStart = datetime;
                        len++;
                    }
                    else
                    {
                        len++;
                        // At 50 the range periodStart..datetime spans 50 slots, the same count
                        // later passed to ReadMeterArchiveAsync; the next missing slot starts a
                        // fresh run.
                        if (len >= 50)
                        {
                            rangesToRead.Add(new DateRange(periodStart.Value, datetime));
                            periodStart = default;
                            len = 0;
                        }
                    }
                }
                else
                {
                    if (periodStart != null)
                    {
                        // A stored slot ends the run, whose last missing slot lies 30 minutes
                        // earlier.
                        rangesToRead.Add(new DateRange(periodStart.Value, datetime.AddMinutes(-30)));
                        periodStart = default;
                        len = 0;
                    }
                }
                datetime = datetime.AddMinutes(30);
            }

            // After the loop datetime is one step past to, so the open run ends 30 minutes back.
            if (periodStart != null)
            {
                rangesToRead.Add(new DateRange(periodStart.Value, datetime.AddMinutes(-30)));
            }

            // Ranges are read one after another, each in its own DoActionAsync call, and each
            // result is cached before the next read starts.
            foreach (var range in rangesToRead)
            {
                await DoActionAsync(async (deviceProxyService, device) =>
                {
                    var result = await deviceProxyService.ReadMeterArchiveAsync(device, meterNumber, range, 50, archiveType);

                    if (!result.IsOk)
                    {
                        throw new MeterDataReadException("Energy archive read error: " + result.ErrorMessage);
                    }

                    // Every returned value is stored with the current local time and the DateMeter
                    // from the reply.
                    _connectionStorage.AddOrUpdateMeterPowerProfileArchive(externalId,
                                                                    meterNumber,
                                                                    result.Values.Select(v => new MeterArchiveValue(DateTimeOffset.Now, result.DateMeter.Value, v)));

                }, externalDevice);
            }

            return Unit.Value;
        }
    }
}
