/*
 * Reads one meter's event journal from a device over a time range and returns it as a model. The
 * query carries the device id, meter byte, Unix-second bounds and a journal type number. Its
 * Validate checks only the journal type, and the handler merges that with the device and meter
 * checks of the DeviceReadCommand base. Inside DoActionAsync the handler asks the device proxy for
 * events in blocks of 50, storing each block with a count of leading events already seen.
 * Afterwards it flattens the blocks into event DTOs, with the serial and meter time of the last
 * block.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Options;
using Syretec.Channels.Nidd;
using Syretec.LpWan.Configurator.Application.Commands.Scef;
using Syretec.LpWan.Configurator.Application.Queries.Scef.Dtos;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Validation;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types.Log;
using System.Collections.Generic;
using Syretec.LpWan.Configurator.ValueObjects;
using Syretec.LpWan.Configurator.Exceptions.Scef;
using System;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class MeterEventsQuery : IRequest<MeterEventsModel>
    {
        public int DeviceId { get; set; }

        public byte MeterId { get; set; }

        public int DateFrom { get; set; }

        public int DateTo { get; set; }

        public int JournalType { get; set; }

        public ValidationResult Validate()
        {
            var validationResult = new ValidationResult();

            // Enum.IsDefined rejects any number that is not a declared JournalType member, which
            // adds one error to the result.
            if (!System.Enum.IsDefined(typeof(JournalType), JournalType))
            {
                validationResult.Add("Журнал", "Не поддерживается");
            }

            return validationResult;
        }
    }

    public class MeterEventsModel
    {
        public MeterEventsModel(int id, string serial, MeterEventsDto events)
        {
            Id = id;
            Serial = serial;
            Events = events;
        }

        public int Id { get; private set; }

        public string Serial { get; private set; }

        public MeterEventsDto Events { get; private set; }
    }

    public class MeterEventsHandler :
        DeviceReadCommand,
        IRequestHandler<MeterEventsQuery, MeterEventsModel>
    {
        public MeterEventsHandler(IConnectionStorage connectionStorage, IDeviceProxyServiceFactory deviceProxyServiceFactory,
            INotificationsListenerService notificationsListenerService, IOptions<ConnectionOptions> connectionOptions, ILog log)
            : base(connectionStorage, deviceProxyServiceFactory, notificationsListenerService, connectionOptions, log)
        {
        }

        public async Task<MeterEventsModel> Handle(MeterEventsQuery request, CancellationToken cancellationToken)
        {
            var deviceId = request.DeviceId;
            var meterNumber = request.MeterId;
            // The base Validate also hands back the device through the out parameter. Merging the
            // request's own errors means one ValidationException reports both kinds at once, and
            // device is used only after that check.
            var validationResult = Validate(deviceId, meterNumber, out var device).Add(request.Validate());
            if (validationResult.HasErrors())
            {
                throw new Exceptions.ValidationException(validationResult);
            }

            var meterId = device.ExternalId;
            // The bounds are read as Unix seconds in UTC, so a DateFrom of 0 becomes 1970-01-01
            // 00:00 UTC.
            var timeFrom = DateTimeOffset.FromUnixTimeSeconds(request.DateFrom).UtcDateTime;
            var timeTo = DateTimeOffset.FromUnixTimeSeconds(request.DateTo).UtcDateTime;
            var journalType = (JournalType)request.JournalType;

            // Each block with the number of its first events that the block before already listed.
            var results = new List<(DeviceProxyMeterReadEventsResult Result, int Listed)>();

            // The lambda fills results from inside the device action, so they are only read after
            // this await completes.
            await DoActionAsync(async (deviceProxyService, d) =>
            {
                // получаем данные блоками по 50, пока не считаем все
                var nextTime = timeFrom;
                var listed = 0;
                while (true)
                {
                    // Each call asks for at most 50 events from nextTime up to timeTo. The loop
                    // keys on that same 50, both to detect a full block and for the skip logic
                    // below.
                    var result = await deviceProxyService.ReadMeterEventsAsync(d, meterNumber, new DateRange(nextTime, timeTo), 50, journalType);
                    if (!result.IsOk)
                    {
                        throw new MeterDataReadException("События: " + result.ErrorMessage);
                    }

                    // Capping at the count of events stamped nextTime keeps Skip from dropping
                    // later events. For example, if the prior block ended with 3 events at
                    // 12:00:05, listed is 3 and nextTime is 12:00:05. A new block starting with
                    // those 3 events skips exactly 3, while a block holding only 2 of them skips
                    // 2.
                    results.Add((result, Math.Min(listed, result.Value.Events.Count(e => e.Time == nextTime))));

                    // A block shorter than 50 ends the loop. A block of exactly 50 always triggers
                    // one more request, which may come back empty.
                    if (result.Value.Events.Length != 50)
                    {
                        break;
                    }

                    // The next range starts at the last event's time, and the events of that time
                    // listed already are left out of it. A whole block of one second holds all the
                    // meter gives of that second, so the next range starts after it.
                    var lastTime = result.Value.Events[result.Value.Events.Length - 1].Time;
                    if (lastTime == nextTime)
                    {
                        // Nothing of the new second has been listed yet, so the next block skips
                        // none.
                        listed = 0;
                        nextTime = lastTime.AddSeconds(1);
                    }
                    else
                    {
                        // Every event at lastTime in this block will come back at the start of the
                        // next range, and this count lets the next pass skip them.
                        listed = result.Value.Events.Count(e => e.Time == lastTime);
                        nextTime = lastTime;
                    }
                }
            }, device);


            // These end up holding the last block's serial and meter time. Earlier blocks' values
            // are overwritten.
            string serial = "";
            DateTime dateMeter = default;
            var eventDtos = new List<MeterEventsDto.EventDto>();
            foreach (var (result, listed) in results)
            {
                serial = result.Serial;
                dateMeter = result.DateMeter.Value;

                // This drops the events the previous block already returned, so each event appears
                // once in eventDtos.
                var events = result.Value.Events.Skip(listed);
                eventDtos.AddRange(events.Select(e => new MeterEventsDto.EventDto(e.Time.ToUnixTimeSecondsAsUnspecified(), e.EventInfo.JournalType, e.EventInfo.EventCode)));
            }

            // The model id is the request's meter byte widened to int. The DTO gets the server's
            // current Unix time, the meter time, and the request's raw bounds and journal type.
            var meterEventsDto = new MeterEventsModel(
                request.MeterId,
                serial,
                new MeterEventsDto(
                    DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    dateMeter.ToUnixTimeSecondsAsUnspecified(),
                    new MeterEventsDto.ParamsDto(request.DateFrom, request.DateTo, journalType),
                    eventDtos));


            return meterEventsDto;
        }
    }
}
