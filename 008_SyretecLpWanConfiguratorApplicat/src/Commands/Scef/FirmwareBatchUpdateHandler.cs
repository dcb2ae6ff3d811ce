/*
 * Updates the firmware of a batch of devices reached over a SCEF channel. Handle validates the
 * command, reads the firmware into memory once, then starts one UpdateDeviceFirmware task per
 * external id and blocks until all of them finish, with a semaphore letting at most ten run at a
 * time. Each task uses the device's stored config to pick modem-specific options and a DFU file
 * builder, opens a channel, and runs the firmware protocol: state check and kill, init, page
 * upload with periodic state checks, missing-page resend rounds, exec, timed waits for reboot and
 * boot, and finally a config read through the mediator. Exceptions inside a device's update are
 * caught and reported as that device's progress error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syretec.Channels;
using Syretec.Channels.Nidd;
using Syretec.Mercury.LpWan.Client;
using Syretec.Mercury.LpWan.Protocol;
using FwPageSize = Syretec.Mercury.LpWan.Protocol.FirmwareDataParams.FU_INIT_REQ_Params.FwPageSize;
using FU_STATE_RSP_Params = Syretec.Mercury.LpWan.Protocol.FirmwareReceiveParams.FU_STATE_RSP_Params;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Options;
using static Syretec.LpWan.Configurator.Options.ModuleFirmwareUpdateOptions;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Services.DFU;
using Syretec.LpWan.Configurator.Services.Scef;
using Syretec.LpWan.Configurator.Validation;
using Syretec.Types.Log;
using MediatR;
using Microsoft.Extensions.Options;
using Syretec.LpWan.Configurator.Domain;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    /// <summary>
    /// Runs a whole firmware batch synchronously inside Handle; per-device results are published
    /// through IDeviceProgressNotificationService rather than returned.
    /// </summary>
    public class FirmwareBatchUpdateHandler : 
        IRequestHandler<FirmwareBatchUpdateCommand>,
        IRequestHandler<FirmwareBatchUpdateCommand, Unit>
    {
        private readonly IConnectionStorage _connectionStorage;
        private readonly INotificationsListenerService _notificationsListenerService;
        private readonly IMediator _mediator;
        private readonly IProtocolParamsSerializer _protocolParamsSerializer;
        private readonly IDeviceProgressNotificationService _deviceProgressNotificationService;
        private readonly IDeviceProxyServiceFactory _deviceProxyServiceFactory;
        /// <summary>
        /// Resolves page size, delays, timers, state-check interval and resend attempts from the
        /// modem type read out of each device's stored config.
        /// </summary>
        private readonly Func<Modems, ModuleFirmwareUpdateOptions.ModemOptions> _moduleFirmwareUpdateOptionsFunc;
        /// <summary>
        /// Gives a DFU file builder for a modem type, so the same firmware bytes may be split
        /// differently for different modems in one batch.
        /// </summary>
        private readonly Func<Modems, IDFUFileBuilder> _dfuFileBuilderFunc;
        private readonly IOptions<ConnectionOptions> _connectionOptions;
        private readonly ILogger _logger;
        private readonly ILog _log;
        /// <summary>
        /// Initial count of the semaphore created in Handle, so at most ten device updates hold it
        /// at the same time.
        /// </summary>
        private const byte MAX_PARALLELISM = 10;
        /// <summary>
        /// Created by Handle for each command and shared by every UpdateDeviceFirmware task of that
        /// command; the using in Handle disposes it only after Task.WaitAll has seen all tasks
        /// finish.
        /// </summary>
        private SemaphoreSlim _semaphore;

        public FirmwareBatchUpdateHandler(
            IConnectionStorage connectionStorage, 
            INotificationsListenerService notificationsListenerService, 
            IMediator mediator, 
            IProtocolParamsSerializer protocolParamsSerializer, 
            IDeviceProgressNotificationService deviceProgressNotificationService, 
            IDeviceProxyServiceFactory deviceProxyServiceFactory, 
            Func<Modems, ModuleFirmwareUpdateOptions.ModemOptions> moduleFirmwareUpdateOptionsFunc, 
            Func<Modems, IDFUFileBuilder> dfuFileBuilderFunc, 
            IOptions<ConnectionOptions> connectionOptions, 
            ILogger logger, 
            ILog log)
        {
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
            _notificationsListenerService = notificationsListenerService ?? throw new ArgumentNullException(nameof(notificationsListenerService));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _protocolParamsSerializer = protocolParamsSerializer ?? throw new ArgumentNullException(nameof(protocolParamsSerializer));
            _deviceProgressNotificationService = deviceProgressNotificationService ?? throw new ArgumentNullException(nameof(deviceProgressNotificationService));
            _deviceProxyServiceFactory = deviceProxyServiceFactory ?? throw new ArgumentNullException(nameof(deviceProxyServiceFactory));
            _moduleFirmwareUpdateOptionsFunc = moduleFirmwareUpdateOptionsFunc ?? throw new ArgumentNullException(nameof(moduleFirmwareUpdateOptionsFunc));
            _dfuFileBuilderFunc = dfuFileBuilderFunc ?? throw new ArgumentNullException(nameof(dfuFileBuilderFunc));
            _connectionOptions = connectionOptions ?? throw new ArgumentNullException(nameof(connectionOptions));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// Validates, buffers the firmware, starts the per-device tasks and blocks the calling
        /// thread on Task.WaitAll; the returned task is already completed when the method returns.
        /// </summary>
        public Task<Unit> Handle(FirmwareBatchUpdateCommand r, CancellationToken cancellationToken)
        {
            var logPrefix = GetType().Name ?? "";

            _logger.Info($"{logPrefix}: Starting ...");

            try
            {
                _logger.Debug($"{logPrefix}: Validating model ...");
                // Validation runs before the stream is read or any device is contacted, so a
                // request with no password, an empty file or no ids fails without side effects.
                var vr = ValidateRequest(r);
                if (vr.HasErrors())
                {
                    throw new ValidationException(vr);
                }

                _logger.Debug($"{logPrefix}: Validating model: Done");

                _logger.Debug($"{logPrefix}: Reading firmware stream...");
                byte[] firmwareBinary = null;
                using (var ms = new MemoryStream())
                {
                    // The firmware is copied into one byte array that every device task receives;
                    // each task builds its own DFU file from it.
                    r.File.CopyTo(ms);
                    firmwareBinary = ms.ToArray();
                }

                using var semaphore = _semaphore = new SemaphoreSlim(MAX_PARALLELISM);

                // ToArray enumerates CreateUpdateTasks, which starts every device task before
                // waiting; tasks beyond the tenth then wait on the semaphore. Because each task
                // catches its own exceptions, device failures normally do not surface here.
                Task.WaitAll(CreateUpdateTasks(r.ExternalIds, firmwareBinary, r.Password, cancellationToken).ToArray());

                return Task.FromResult(Unit.Value);
            }
            catch (Exception ex)
            {
                // Reached for validation, stream or wait failures; the exception is logged and
                // rethrown to the mediator caller.
                _logger.Error(ex, $"{logPrefix}: Error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Lazily yields one started task per external id; a duplicate id produces a second
        /// concurrent update of the same device.
        /// </summary>
        private IEnumerable<Task> CreateUpdateTasks(
            IEnumerable<string> externalIds, 
            byte[] firmware, 
            string password, 
            CancellationToken cancellationToken)
        {
            foreach (var externalId in externalIds)
            {
                yield return UpdateDeviceFirmware(
                    externalId,
                    firmware,
                    password,
                    cancellationToken
                );
            }
        }

        /// <summary>
        /// Runs the full update for one device while holding one semaphore slot; it reports
        /// progress percentages 0 to 100 and ends with either a Completed or an Error notification.
        /// </summary>
        private async Task UpdateDeviceFirmware(
            string externalId, 
            byte[] firmware, 
            string password, 
            CancellationToken cancellationToken)
        {
            try
            {
                // The wait takes no cancellation token, so a queued task keeps waiting for a slot
                // even after cancellation; it then fails at the first cancellable delay.
                await _semaphore.WaitAsync();

                var logPrefix = $"{GetType().Name}: {externalId}";
                // Stays null until the device object is built, so the finally only disconnects
                // when a device exists.
                IDevice device = null;

                try
                {
                    await _deviceProgressNotificationService.ChangedAsync(
                        DeviceProgress.Running(externalId, "Подготовка...", new Percent(0)));

                    _logger.Debug($"{logPrefix}: Getting config...");
                    var state = _connectionStorage.GetDeviceState(externalId);

                    _logger.Debug($"{logPrefix}: Deserializing config...");
                    // The stored config is deserialized only to learn the modem type, which
                    // selects both options and DFU builder.
                    var configModel = _protocolParamsSerializer.Deserialize(state.Config.Params);

                    _logger.Debug($"{logPrefix}: Getting model options for {configModel.DeviceInfo.Modem}...");
                    var modelOptions = _moduleFirmwareUpdateOptionsFunc(configModel.DeviceInfo.Modem);

                    // One call yields the protocol enum sent in the init request and the builder's
                    // page size, so the page size announced to the device matches how the file is
                    // split.
                    var (pageSizeParam, dfuPageSize) = GetPageSize(modelOptions.PageSize);

                    _logger.Debug($"{logPrefix}: Building DFU file...");
                    var dfuFileBuilder = _dfuFileBuilderFunc(configModel.DeviceInfo.Modem);
                    var dfuFile = dfuFileBuilder.Build(dfuPageSize, firmware);

                    _logger.Debug($"{logPrefix}: Creating device...");
                    // Each device gets its own channel, proxy service and device object; nothing
                    // from this block is shared between tasks.
                    var channel = CreateChannel(state.Device);
                    var deviceProxyService = _deviceProxyServiceFactory.Create();
                    var devCfgParams = GetConfigParams(channel, deviceProxyService);
                    device = new LpWan.Configurator.Services.Device(devCfgParams, new LpWanConfig(devCfgParams));

                    // The four request objects built next are created once per device; the state
                    // request is reused for every state check below.
                    _logger.Debug($"{logPrefix}: Starting firmware update...");

                    //
                    // Init FW Update 
                    //
                    var reqState = new FirmwareDataParams
                    {
                        RequestType = FirmwareRequestType.FU_STATE_REQ,
                        AnswerRequired = true,
                    };

                    // Announces the file size, CRC and page size of the DFU file before any page
                    // is sent; no answer is requested.
                    var reqInit = new FirmwareDataParams
                    {
                        RequestType = FirmwareRequestType.FU_INIT_REQ,
                        AnswerRequired = false,
                        FU_INIT_REQ = new FirmwareDataParams.FU_INIT_REQ_Params
                        {
                            FileSize = dfuFile.FileSize,
                            FileCRC = dfuFile.Crc,
                            PageSize = pageSizeParam,
                        }
                    };

                    // Sent only when the device reports a state other than IDLE, to abort an
                    // earlier unfinished update.
                    var reqKill = new FirmwareDataParams
                    {
                        RequestType = FirmwareRequestType.FU_KILL_REQ,
                        AnswerRequired = true,
                    };

                    // Starts the uploaded firmware with the modem's safety timer and a restart
                    // timer of 0; no answer is requested because the device is expected to reboot.
                    var reqExec = new FirmwareDataParams
                    {
                        RequestType = FirmwareRequestType.FU_EXEC_REQ,
                        AnswerRequired = false,
                        FU_EXEC_REQ = new FirmwareDataParams.FU_EXEC_REQ_Params
                        {
                            SafetyTimer = modelOptions.SafetyTimer,
                            RestartTimer = 0
                        },
                    };

                    //
                    // Вычисление весов шагов прогресса
                    //
                    var sendDelay = modelOptions.DelayBetweenPagesMs + 100;
                    // Estimated upload seconds: per-page delay plus 100 ms, times the page count,
                    // plus 10 percent. For 200 pages and a 400 ms delay: 200 * 500 / 1000 * 1.1 =
                    // 110 seconds.
                    var sendTime = (int)(dfuFile.Pages.Count * sendDelay / 1000d * 1.1); 

                    // A fifth of the upload time is set aside as the resend phase's share; 110
                    // gives 22.
                    var buffer = (int)(sendTime * 0.2);

                    // Total estimated seconds used as the 100 percent scale; with 30 s wait after
                    // exec and 60 s boot wait: 110 + 22 + 30 + 60 = 222. If every term is zero the
                    // divisions below throw, which the device catch reports.
                    var totalTimeSecs = sendTime + buffer + modelOptions.WaitAfterExecSeconds + modelOptions.WaitBootSeconds;

                    // Integer shares of the 100 percent; for the numbers above: send 49, resend 9,
                    // reboot wait 13.
                    var percentsSend = sendTime * 100 / totalTimeSecs;
                    var percentsOnResend = buffer * 100 / totalTimeSecs;
                    var percentsWaitReboot = modelOptions.WaitAfterExecSeconds * 100 / totalTimeSecs;
                    // The boot wait takes the remainder, so the four shares always sum to 100;
                    // here 100 - 71 = 29, absorbing the truncation of the other three.
                    var percentsWaitBoot = 100 - (percentsSend + percentsOnResend + percentsWaitReboot);

                    await _deviceProgressNotificationService.ChangedAsync(
                        DeviceProgress.Running(externalId, "Запрос состояния...", new Percent(0)));

                    // Check state
                    _logger.Debug($"{logPrefix}: Requesting state...");
                    // Every protocol call throws on a non-OK result, which ends this device's
                    // update through the catch below.
                    var res = await deviceProxyService.WriteFirmwareAsyc(device, password, reqState);
                    if (!res.IsOk)
                    {
                        throw new ModuleFirmwareUpdateException(res.ErrorMessage);
                    }

                    _logger.Debug($"{logPrefix}: State is {Enum.GetName(typeof(FU_STATE_RSP_Params.DFUStatus), res.Params.FU_STATE_RSP.Status)}");
                    // A device busy with an earlier transfer is killed before init; the kill
                    // response is only checked for IsOk, not for a new state.
                    if (res.Params.FU_STATE_RSP.Status != FU_STATE_RSP_Params.DFUStatus.IDLE)
                    {
                        _logger.Debug($"{logPrefix}: Not in IDLE state -> kill...");
                        res = await deviceProxyService.WriteFirmwareAsyc(device, password, reqKill);
                        if (!res.IsOk)
                        {
                            throw new ModuleFirmwareUpdateException(res.ErrorMessage);
                        }
                    }

                    // Cancellation first takes effect at cancellable delays like this one,
                    // throwing into the device catch, which reports it as an error.
                    await Task.Delay(100, cancellationToken);

                    await _deviceProgressNotificationService.ChangedAsync(
                        DeviceProgress.Running(externalId, "Инициализация загрузки...", new Percent(0)));

                    // Init firmware upgrade
                    _logger.Debug($"{logPrefix}: Initializing request...");
                    // Init follows the state check or kill so the device starts receiving from a
                    // clean state.
                    res = await deviceProxyService.WriteFirmwareAsyc(device, password, reqInit);
                    if (!res.IsOk)
                    {
                        throw new ModuleFirmwareUpdateException(res.ErrorMessage);
                    }

                    await Task.Delay(100, cancellationToken);

                    //
                    // Send pages 
                    //
                    for (var i = 0; i < dfuFile.Pages.Count; ++i)
                    {
                        // Upload progress covers only the send share: page i reports i *
                        // percentsSend / pageCount, e.g. page index 100 of 200 with a share of 49
                        // gives 24 percent.
                        await _deviceProgressNotificationService.ChangedAsync(
                            DeviceProgress.Running(
                                externalId,
                                $"Загрузка страницы {i + 1} из {dfuFile.Pages.Count}...",
                                percent: new Percent((byte)(i * percentsSend / dfuFile.Pages.Count))
                            )
                        );

                        _logger.Debug($"{logPrefix}: Sending page index {i} ({i + 1} of {dfuFile.Pages.Count})...");
                        // Pages are sent without an acknowledgement, so delivery is confirmed only
                        // through the state checks and the missing-page list later.
                        res = await deviceProxyService.WriteFirmwareAsyc(
                            device,
                            password,
                            BuildPageRequest((uint)i, dfuFile.Pages[i]));

                        if (!res.IsOk)
                        {
                            throw new ModuleFirmwareUpdateException(res.ErrorMessage);
                        }

                        // The configured pause between pages is honoured after every page,
                        // including the last.
                        await Task.Delay(modelOptions.DelayBetweenPagesMs, cancellationToken);

                        //
                        // Check state periodically
                        //
                        if ((i + 1) % modelOptions.CheckStateEvery == 0)
                        {
                            // With CheckStateEvery = 20 the state is checked after pages 20, 40,
                            // 60 and so on; the value is a modulo divisor and must be non-zero.
                            _logger.Debug($"{logPrefix}: Requesting state (every {modelOptions.CheckStateEvery} page)...");
                            res = await deviceProxyService.WriteFirmwareAsyc(device, password, reqState);
                            if (!res.IsOk)
                            {
                                throw new ModuleFirmwareUpdateException(res.ErrorMessage);
                            }

                            _logger.Debug($"{logPrefix}: State is {Enum.GetName(typeof(FU_STATE_RSP_Params.DFUStatus), res.Params.FU_STATE_RSP.Status)}");
                            // Only the EXCEPTION state aborts during upload; any other state lets
                            // sending continue.
                            if (res.Params.FU_STATE_RSP.Status == FU_STATE_RSP_Params.DFUStatus.EXCEPTION)
                            {
                                throw new ModuleFirmwareUpdateException(
                                    "Загрузка прервана из-за ошибки" +
                                    $"(Статус {Enum.GetName(typeof(FU_STATE_RSP_Params.DFUStatus), res.Params.FU_STATE_RSP.Status)})");
                            }
                        }
                    }

                    //
                    // Check downloading is complete - ReSend missed pages
                    //
                    await _deviceProgressNotificationService.ChangedAsync(
                        DeviceProgress.Running(
                            externalId,
                            $"Проверка загруженных страниц...",
                            percent: new Percent((byte)percentsSend)));

                    // Maximum number of resend rounds before the update is declared incomplete.
                    var attemptsCnt = modelOptions.PagesResendAttempts;
                    // Each pass checks the state first: COMPLETE ends the loop, RECEIVING allows a
                    // resend round while i is within the limit, anything else fails. With 3
                    // attempts, rounds run on passes 1 to 3 and a fourth RECEIVING report throws.
                    for (var i = 1 ;; ++i)
                    {
                        _logger.Debug($"{logPrefix}: Requesting state...");
                        res = await deviceProxyService.WriteFirmwareAsyc(device, password, reqState);
                        if (!res.IsOk)
                        {
                            throw new ModuleFirmwareUpdateException(res.ErrorMessage);
                        }

                        _logger.Debug($"{logPrefix}: State is {Enum.GetName(typeof(FU_STATE_RSP_Params.DFUStatus), res.Params.FU_STATE_RSP.Status)}");
                        if (res.Params.FU_STATE_RSP.Status == FU_STATE_RSP_Params.DFUStatus.COMPLETE)
                        {
                            // Окончание цикла дозагрузки
                            break;
                        }
                        else if (res.Params.FU_STATE_RSP.Status != FU_STATE_RSP_Params.DFUStatus.RECEIVING)
                        {
                            // Only RECEIVING means the device still accepts pages; any other
                            // non-complete state makes resending pointless.
                            throw new ModuleFirmwareUpdateException(
                                "Дозагрузка страниц невозможна. Ожидаемый статус RECEIVING, " +
                                $"Фактический статус {Enum.GetName(typeof(FU_STATE_RSP_Params.DFUStatus), res.Params.FU_STATE_RSP.Status)}");
                        }
                        else
                        {
                            // With zero attempts configured, the first RECEIVING report already
                            // fails the update.
                            if (i > attemptsCnt)
                            {
                                throw new ModuleFirmwareUpdateException(
                                    "Загрузка прошивки не завершена. Ожидаемый статус COMPLETE, " +
                                    $"Фактический статус {Enum.GetName(typeof(FU_STATE_RSP_Params.DFUStatus), res.Params.FU_STATE_RSP.Status)}");
                            }

                            _logger.Debug($"{logPrefix}: Requesting missing pages (attempt {i})...");
                            // The missing-page list is always requested starting from page 0, so
                            // the device reports gaps across the whole file.
                            res = await deviceProxyService.WriteFirmwareAsyc(device, password, BuildMissingPagesRequest(0));

                            if (!res.IsOk)
                            {
                                throw new ModuleFirmwareUpdateException(res.ErrorMessage);
                            }

                            // When the device counts all pages as received, nothing is resent and
                            // the loop simply checks the state again on its next pass.
                            if (res.Params.FU_MISS_LIST.ReceivedPagesCount < dfuFile.Pages.Count)
                            {
                                _logger.Warn($"{logPrefix}: Found {dfuFile.Pages.Count - res.Params.FU_MISS_LIST.ReceivedPagesCount} " + 
                                             $"missed pages -> ReSending...");

                                int pageCounter = 0;
                                foreach (var pageIndex in res.Params.FU_MISS_LIST.PagesNumbers)
                                {
                                    // Resend progress fills the resend share in proportion to
                                    // pages resent: with send share 49, resend share 9 and 3
                                    // missing pages, the third page reports 49 + 2 * 9 / 3 = 55
                                    // percent.
                                    await _deviceProgressNotificationService.ChangedAsync(
                                        DeviceProgress.Running(
                                            externalId,
                                            $"Повторная загрузка страницы {pageIndex} ({pageCounter + 1} из {res.Params.FU_MISS_LIST.PagesNumbers.Length})...",
                                            percent: new Percent((byte)(percentsSend + (byte)((pageCounter * percentsOnResend) / res.Params.FU_MISS_LIST.PagesNumbers.Length)))));

                                    _logger.Debug($"{logPrefix}: ReSending page with index {pageIndex}...");
                                    // Missing page numbers from the device index the locally built
                                    // DFU pages directly, so both sides must use the same page
                                    // size and numbering.
                                    var resendRes = await deviceProxyService.WriteFirmwareAsyc(
                                        device,
                                        password,
                                        BuildPageRequest(pageIndex, dfuFile.Pages[(int)pageIndex]));

                                    if (!resendRes.IsOk)
                                    {
                                        throw new ModuleFirmwareUpdateException(resendRes.ErrorMessage);
                                    }

                                    await Task.Delay(modelOptions.DelayBetweenPagesMs, cancellationToken);
                                    pageCounter++;
                                }
                            }
                        }
                    }

                    //
                    // Execute firmware upgrade and wait reboot
                    //
                    await _deviceProgressNotificationService.ChangedAsync(
                        DeviceProgress.Running(
                            externalId,
                            $"Установка обновлённой прошивки...",
                            percent: new Percent((byte)(percentsSend + percentsOnResend))));

                    // Progress now stands at the sum of send and resend shares, the point where
                    // the reboot wait begins.
                    await Task.Delay(100, cancellationToken);
                    _logger.Debug($"{logPrefix}: Executing uploaded firmware...");
                    // Exec is the last command sent; from here on the code only waits for the
                    // device to go offline and come back.
                    res = await deviceProxyService.WriteFirmwareAsyc(device, password, reqExec);
                    if (!res.IsOk)
                    {
                        throw new ModuleFirmwareUpdateException(res.ErrorMessage);
                    }

                    _logger.Debug($"{logPrefix}: Waiting for disconnect ( timeout = {modelOptions.WaitAfterExecSeconds} secs) ... ");
                    // Do-while loops run at least one one-second step and divide by the wait time,
                    // so WaitAfterExecSeconds and WaitBootSeconds must be positive.
                    var timeElapsed = 0;
                    do
                    {
                        await Task.Delay(1000, cancellationToken);
                        timeElapsed += 1;

                        // Reboot progress advances linearly per second: at 15 of 30 seconds with a
                        // share of 13 it adds 6 percent.
                        await _deviceProgressNotificationService.ChangedAsync(
                            DeviceProgress.Running(
                                externalId,
                                $"Установка обновлённой прошивки...",
                                percent: new Percent((byte)(percentsSend + percentsOnResend + (timeElapsed * percentsWaitReboot / modelOptions.WaitAfterExecSeconds)))));

                    } while (timeElapsed < modelOptions.WaitAfterExecSeconds);

                    await _deviceProgressNotificationService.ChangedAsync(
                        DeviceProgress.Running(
                            externalId,
                            $"Перезагрузка модуля...",
                            percent: new Percent((byte)(percentsSend + percentsOnResend + percentsWaitReboot))));

                    _logger.Debug($"{logPrefix}: Waiting {modelOptions.WaitBootSeconds} secs for booting  ... ");

                    // The boot wait is a fixed delay; the device is not polled during it, and only
                    // the config read afterwards shows whether it came back.
                    timeElapsed = 0;
                    do
                    {
                        await Task.Delay(1000, cancellationToken);
                        timeElapsed += 1;

                        await _deviceProgressNotificationService.ChangedAsync(
                            DeviceProgress.Running(
                                externalId,
                                $"Перезагрузка модуля...",
                                percent: new Percent((byte)(percentsSend + percentsOnResend + percentsWaitReboot + (percentsWaitBoot * timeElapsed / modelOptions.WaitBootSeconds)))));

                    } while (timeElapsed < modelOptions.WaitBootSeconds);

                    _logger.Debug($"{logPrefix}: Waiting {modelOptions.WaitBootSeconds} secs for booting: Done");

                    await _deviceProgressNotificationService.ChangedAsync(
                        DeviceProgress.Running(
                            externalId,
                            $"Чтение конфигурации...",
                            percent: new Percent(100)));

                    // Two tries in total: the counter is compared, then incremented, so the first
                    // failure sees 2 and retries with an "attempt 2" notice, and the second
                    // failure sees 3 and rethrows into the device catch.
                    byte connectAttempts = 2;
                    byte connectAttempt = 1;
                    while (connectAttempt++ <= connectAttempts)
                    {
                        try
                        {
                            _logger.Debug($"{logPrefix}: Reading configuration... ");

                            // Read config
                            await _mediator.Send(new DeviceReadConfigCommand
                            {
                                Model = new DeviceReadConfigCommandModel
                                {
                                    ExternalId = externalId
                                }
                            });

                            _logger.Debug($"{logPrefix}: Reading configuration: Done ");
                            break;
                        }
                        catch
                        {
                            // The bare rethrow keeps the mediator's original exception and stack
                            // for the device error report.
                            if (connectAttempt > connectAttempts)
                            {
                                throw;
                            }

                            await _deviceProgressNotificationService.ChangedAsync(
                                DeviceProgress.Running(
                                    externalId,
                                    $"Чтение конфигурации (попытка {connectAttempt})...",
                                    percent: new Percent(100)));
                        }
                    }

                    // Completed is only published after the config was read back successfully.
                    await _deviceProgressNotificationService.ChangedAsync(
                        DeviceProgress.Completed(externalId));

                    // This final pause takes no cancellation token and still holds the semaphore
                    // slot.
                    await Task.Delay(1000);
                    _logger.Info($"{logPrefix}: Done");
                }
                catch (Exception ex)
                {
                    // Any failure of this device, including cancellation, ends here: it is logged
                    // and published as an error, and other devices keep running.
                    _logger.Error(ex, $"{logPrefix}: Error: {ex.Message}");

                    await _deviceProgressNotificationService.ChangedAsync(
                        DeviceProgress.Error(externalId, ex.Message));
                }
                finally
                {
                    // The device is disconnected on both success and failure once it was created.
                    device?.Disconnect();
                }
            }
            finally
            {
                // The slot is released in an outer finally so that a failing error notification
                // cannot keep it taken.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Collects all missing-field errors instead of stopping at the first one, so the
        /// ValidationException lists every problem.
        /// </summary>
        private ValidationResult ValidateRequest(FirmwareBatchUpdateCommand r)
        {
            var vr = new ValidationResult();

            if (string.IsNullOrWhiteSpace(r.Password))
            {
                vr.Add(nameof(r.Password), "Required");
            }

            // A zero-length file counts as missing, since no DFU pages could be built from it.
            if (r.File == null || r.File.Length == 0)
            {
                vr.Add(nameof(r.File), "Required");
            }

            if (r.ExternalIds == null || !r.ExternalIds.Any())
            {
                vr.Add(nameof(r.ExternalIds), "Required");
            }

            return vr;
        }

        /// <summary>
        /// Builds a channel for one device from its SCS-AS id and config id plus the shared SCEF
        /// base address and stored credentials.
        /// </summary>
        private Channel CreateChannel(Domain.Scef.Device externalDevice)
        {
            var connectionParams = _connectionStorage.GetConnectionParams();

            // The request lifetime is the answer timeout minus 2 seconds, never negative: 30 gives
            // 28, and 2 or less gives 0.
            return new ConcurrentChannel(
                _connectionOptions.Value.ScefApiBaseUri,
                externalDevice.ScsAsId,
                externalDevice.Configuration.ConfigId,
                connectionParams.Username,
                connectionParams.Password,

                // adjust request's lifetime to max send duration
                // cloud expects request timeout precision = 1 sec
                Convert.ToUInt16(_connectionOptions.Value.ScefAnswerTimeout > 2 ?
                                 _connectionOptions.Value.ScefAnswerTimeout - 2 :
                                 0),
                _notificationsListenerService,
                _log);
        }

        /// <summary>
        /// Device passwords here stay empty; the firmware calls pass the command's password
        /// explicitly, and the proxy service doubles as the config callback.
        /// </summary>
        private LpWanConfigParams GetConfigParams(Channel channel, IClientConfigCallback configCallback)
        {
            var devCfgParams = new LpWanConfigParams
            {
                Channel = channel,
                PasswordDecrypt = string.Empty,
                PasswordWrite = string.Empty,
                AnswerTimeout = _connectionOptions.Value.ScefAnswerTimeout,
                KeepAliveInterval = 0,  // Это как-будто лишний пакет, выглядит так, что сервер его не понимает и таймер не дает
                CountTrySend = _connectionOptions.Value.ScefCountTrySend,
                MaxPackageSize = 100,
                Log = _log,
                ConfigCallback = configCallback,
                Mode = LpWanConfigMode.SCEF

            };

            return devCfgParams;
        }

        /// <summary>
        /// Maps a configured page size in bytes to the protocol enum and the builder size; an
        /// unsupported value such as 2048 falls back to the 128-byte pair.
        /// </summary>
        internal static (FwPageSize, PageSize) GetPageSize(
            ushort optionsPageSize)
        {
            var defaultPageSize = (ushort)128;

            var pageSizeMap = new Dictionary<ushort, (FwPageSize, PageSize)>
            {
                [128] = (FwPageSize.PAGESIZE_128, PageSize.Size128),
                [256] = (FwPageSize.PAGESIZE_256, PageSize.Size256),
                [512] = (FwPageSize.PAGESIZE_512, PageSize.Size512),
                [1024] = (FwPageSize.PAGESIZE_1024, PageSize.Size1024),
                [4096] = (FwPageSize.PAGESIZE_4096, PageSize.Size4096),
                [8192] = (FwPageSize.PAGESIZE_8192, PageSize.Size8192)
            };

            // Unknown sizes do not fail the update, so a misconfigured modem still proceeds with
            // 128-byte pages.
            if(!pageSizeMap.ContainsKey(optionsPageSize))
            {
                return pageSizeMap[defaultPageSize];
            }

            return pageSizeMap[optionsPageSize];
        }

        /// <summary>
        /// Data pages carry their index so the device can place resent pages, and ask for no
        /// answer, which is why completeness is checked separately.
        /// </summary>
        internal static FirmwareDataParams BuildPageRequest(
            uint pageIndex,
            byte[] pageData)
        {
            return new FirmwareDataParams
            {
                RequestType = FirmwareRequestType.FU_DATA,
                AnswerRequired = false,
                FU_DATA = new FirmwareDataParams.FU_DATA_Params
                {
                    PageIndex = pageIndex,
                    PageData = pageData
                }
            };
        }

        /// <summary>
        /// The answer to this request carries the received page count and the numbers of pages
        /// still missing from fromPage onward.
        /// </summary>
        internal static FirmwareDataParams BuildMissingPagesRequest(
            uint fromPage)
        {
            return new FirmwareDataParams
            {
                RequestType = FirmwareRequestType.FU_MISS_REQ,
                AnswerRequired = true,
                FU_MISS_REQ = new FirmwareDataParams.FU_MISS_REQ_Params
                {
                    PageIndex = fromPage,
                },
            };
        }
    }
}
