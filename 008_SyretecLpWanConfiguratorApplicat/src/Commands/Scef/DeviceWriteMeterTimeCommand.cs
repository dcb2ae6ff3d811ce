/*
 * Sets a meter's clock through a two-step start and end exchange, with optional limits on time
 * shift and channel delay. The model's Validate range-checks only the limits that are set. The
 * handler converts them to the units of WriteTimeParams, using defaults for absent ones, then
 * sends the start and end requests inside DoActionAsync. The time sent in the end step is the
 * requested Unix time plus the time elapsed since the handler began, so the meter gets a value
 * advanced by the processing delay.
 */
using Device = Syretec.LpWan.Configurator.Domain.Scef.Device;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Exceptions.Scef;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Validation;
using Syretec.Channels.Nidd;
using MediatR;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types.Log;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class DeviceWriteMeterTimeCommand : IRequest
    {
        public DeviceWriteMeterTimeModel Model { get; set; }
    }

    public class DeviceWriteMeterTimeModel
    {
        public int DeviceId { get; set; }

        public Byte MeterId { get; set; }

        public string Password { get; set; }
        
        public int? MaxShiftTime { get; set; }
        
        public int? MinShiftTime { get; set; }

        public int? MaxChannelDelay { get; set; }

        /// <summary>
        /// Requested time as Unix seconds; for example, 86400 becomes one day after the Unix epoch,
        /// at 00:00 UTC.
        /// </summary>
        public long TimeUtc { get; set; }

        /// <summary>
        /// Null limits are skipped, so a model with no limits passes. Each set limit outside its
        /// range adds one entry keyed by that field's label.
        /// </summary>
        public ValidationResult Validate()
        {
            var result = new ValidationResult();

            if (MaxShiftTime != null)
            {
                if (MaxShiftTime < 0 || MaxShiftTime > 86400)
                {
                    result.Add("Максимальный разбег времени, сек", "Введите значение в даиапазоне 0..86400");
                }
            }

            if (MinShiftTime != null)
            {
                if (MinShiftTime < 0 || MinShiftTime > 60)
                {
                    result.Add("Минимальный разбег времени, сек", "Введите значение в даиапазоне 0..60");
                }
            }

            if (MaxChannelDelay != null)
            {
                if (MaxChannelDelay < 0 || MaxChannelDelay > 60)
                {
                    result.Add("Максимальная задержка канала, сек", "Введите значение в даиапазоне 0..60");
                }
            }

            return result;
        }
    }

    public class DeviceWriteMeterTimeHandler : DeviceReadCommand, IRequestHandler<DeviceWriteMeterTimeCommand>
    {
        public DeviceWriteMeterTimeHandler(IConnectionStorage connectionStorage,
                                           IDeviceProxyServiceFactory deviceProxyServiceFactory,
                                           INotificationsListenerService notificationsListenerService,
                                           IOptions<ConnectionOptions> connectionOptions,
                                           ILog log)
            : base(connectionStorage,
                   deviceProxyServiceFactory,
                   notificationsListenerService,
                   connectionOptions,
                   log)
        {
        }

        public async Task<Unit> Handle(DeviceWriteMeterTimeCommand r, CancellationToken cancellationToken)
        {
            // Captured before validation, so the elapsed time added to the written time also
            // covers validation and the start exchange.
            var timeStart = DateTime.Now;
            var validationResult = r.Model.Validate();
            if (validationResult.HasErrors())
            {
                throw new ValidationException(validationResult);
            }

            var deviceId = r.Model.DeviceId;
            var meterNumber = r.Model.MeterId;
            var validation = Validate(deviceId, meterNumber, out Device device);
            if (validation.HasErrors())
            {
                throw new ValidationException(validation);
            }

            // Without a MaxShiftTime the largest uint is sent. A set value within 0..86400 is cast
            // directly and stays in seconds.
            uint maxShiftTimeSeconds = uint.MaxValue; //0xFFFF_FFFF
            if(r.Model.MaxShiftTime != null)
            {
                maxShiftTimeSeconds = (uint)r.Model.MaxShiftTime;
            }

            // MinShiftTime and MaxChannelDelay are seconds in the model but milliseconds in
            // WriteTimeParams. The validated maximum of 60 gives 60000 ms, which fits in a ushort
            // (max 65535).
            ushort minShiftTimeMs = 0;
            if (r.Model.MinShiftTime != null)
            {
                minShiftTimeMs = (ushort)(r.Model.MinShiftTime * 1000);
            }

            ushort maxChannelDelayMs = 65535; //0xFFFF
            if (r.Model.MaxChannelDelay != null)
            {
                maxChannelDelayMs = (ushort)(r.Model.MaxChannelDelay * 1000);
            }

            var password = r.Model.Password;
            // FromUnixTimeSeconds gives a zero-offset value whose DateTime has Unspecified kind.
            // SpecifyKind marks it as UTC without shifting the clock value.
            var timeToWrite = DateTime.SpecifyKind(DateTimeOffset.FromUnixTimeSeconds(r.Model.TimeUtc).DateTime, DateTimeKind.Utc);

            await DoActionAsync(async (deviceProxyService, lDevice) =>
            {
                var startTimeStartRes = await deviceProxyService.WriteMeterTimeStartAsync(lDevice, meterNumber, password, new WriteTimeParams()
                {
                    MaxShiftTime = maxShiftTimeSeconds,
                    MinShiftTime = minShiftTimeMs,
                    MaxChannelDelay = maxChannelDelayMs
                });

                if (!startTimeStartRes.IsOk)
                {
                    throw new MeterDataWriteException("Время (начало установки): " + startTimeStartRes.ErrorMessage);
                }

                // This is a local clock difference. For example, if the start step finishes 2.5 s
                // after timeStart, the end step sends timeToWrite plus 2.5 s.
                var actionPerformTime = DateTime.Now - timeStart;

                var writeTimeEndRes = await deviceProxyService.WriteMeterTimeEndAsync(lDevice, meterNumber, password, timeToWrite.AddSeconds(actionPerformTime.TotalSeconds));
                if (!writeTimeEndRes.IsOk)
                {
                    throw new MeterDataWriteException("Время (завершение установки): " + writeTimeEndRes.ErrorMessage);
                }

                // When Params is null the comparison is false and the write counts as done. A
                // ShiftTimeMin result puts the meter's reported shift in the exception message
                // instead.
                if (writeTimeEndRes.Params?.WriteResult == WriteTimeResult.ShiftTimeMin)
                {
                    throw new MeterDataWriteException(string.Format("Установка времени не выполнена. Разбег времени {0} мс.", writeTimeEndRes.Params?.ShiftTime));
                }
            }, device);

            return Unit.Value;
        }
    }
}
