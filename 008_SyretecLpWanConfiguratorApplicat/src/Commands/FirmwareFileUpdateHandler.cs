/*
 * Uploads a firmware file to the connected LPWAN module and brings the module back online, as a
 * MediatR request handler. Handle checks the connection and request, buffers the file, and splits
 * it into pages with a per-modem DFU builder. It then drives the device through state, kill, init,
 * page-upload, missing-page and execute commands via the device proxy service. After that it waits
 * for the disconnect and reboot and re-runs ConnectCommand. Progress percentages come from
 * estimated durations of each phase, and connection-lost notifications stay off from just after
 * validation until the finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Logging;
using static Syretec.LpWan.Configurator.Options.ModuleFirmwareUpdateOptions;
using Syretec.LpWan.Configurator.Repository;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.Services.DFU;
using Syretec.LpWan.Configurator.Validation;
using MediatR;
using Microsoft.Extensions.Options;
using Syretec.Mercury.LpWan.Client;
using Syretec.Mercury.LpWan.Protocol;
using PageSize = Syretec.LpWan.Configurator.Services.DFU.PageSize;
using static Syretec.Mercury.LpWan.Protocol.FirmwareDataParams.FU_INIT_REQ_Params;
using static Syretec.Mercury.LpWan.Protocol.FirmwareReceiveParams.FU_STATE_RSP_Params;

namespace Syretec.LpWan.Configurator.Application.Commands
{
    /// <summary>
    /// Holds only injected services, so all per-update state (pages, percentages, device state)
    /// lives in locals of Handle.
    /// </summary>
    public class FirmwareFileUpdateHandler:
        IRequestHandler<FirmwareFileUpdateCommand>
    {
        private readonly IDataStorage _dataStorage;
        private readonly IDeviceFactory _deviceFactory;
        private readonly IDeviceProxyService _deviceProxyService;
        private readonly IClientConfigCallback _clientConfigCallback;
        private readonly IConnectionLostNotificationService _connectionLostNotificationService;
        private readonly IModuleFirmwareUpdateProgressService _moduleFirmwareUpdateProgressService;
        /// <summary>
        /// Picks the DFU file builder for the modem type read from the configuration model's
        /// DeviceInfo.
        /// </summary>
        private readonly Func<Modems, IDFUFileBuilder> _dfuFileBuilderFunc;
        /// <summary>
        /// Supplies per-modem tuning: page size, inter-page delay, state-check interval, resend
        /// attempts, safety timer and post-exec and boot waits.
        /// </summary>
        private readonly Func<Modems, LpWan.Configurator.Options.ModuleFirmwareUpdateOptions.ModemOptions> _moduleFirmwareUpdateOptionsFunc;
        private readonly ILogger _logger;
        /// <summary>
        /// Read only for NIDD connections, to wait ScefWaitAfterReboot seconds after the reboot.
        /// </summary>
        private readonly IOptions<LpWan.Configurator.Options.ConnectionOptions> _connectionOptions;
        /// <summary>
        /// Used to dispatch ConnectCommand once the module has rebooted.
        /// </summary>
        private readonly IMediator _mediator;

        public FirmwareFileUpdateHandler(IDataStorage dataStorage,
            IDeviceFactory deviceFactory,
            IDeviceProxyService deviceProxyService,
            IClientConfigCallback clientConfigCallback,
            IConnectionLostNotificationService connectionLostNotificationService,
            IModuleFirmwareUpdateProgressService moduleFirmwareUpdateProgressService,
            Func<Modems, IDFUFileBuilder> dfuFileBuilderFunc,
            Func<Modems, LpWan.Configurator.Options.ModuleFirmwareUpdateOptions.ModemOptions> moduleFirmwareUpdateOptionsFunc,
            ILogger logger,
            IOptions<LpWan.Configurator.Options.ConnectionOptions> connectionOptions,
            IMediator mediator)
        {
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            _deviceFactory = deviceFactory ?? throw new ArgumentNullException(nameof(deviceFactory));
            _deviceProxyService = deviceProxyService ?? throw new ArgumentNullException(nameof(deviceProxyService));
            _clientConfigCallback = clientConfigCallback ?? throw new ArgumentNullException(nameof(clientConfigCallback));
            _connectionLostNotificationService = connectionLostNotificationService;
            _moduleFirmwareUpdateProgressService = moduleFirmwareUpdateProgressService ?? throw new ArgumentNullException(nameof(moduleFirmwareUpdateProgressService));
            _dfuFileBuilderFunc = dfuFileBuilderFunc ?? throw new ArgumentNullException(nameof(dfuFileBuilderFunc));
            _moduleFirmwareUpdateOptionsFunc = moduleFirmwareUpdateOptionsFunc ?? throw new ArgumentNullException(nameof(moduleFirmwareUpdateOptionsFunc));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _connectionOptions = connectionOptions ?? throw new ArgumentNullException(nameof(connectionOptions));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        /// <summary>
        /// Returns Unit.Value after a successful reconnect; every failure is logged and rethrown
        /// from the outer catch.
        /// </summary>
        public async Task<Unit> Handle(FirmwareFileUpdateCommand r, CancellationToken cancellationToken)
        {
            string thisClassName = GetType().Name;

            _logger.Info(thisClassName + ": Starting ...");

            try
            {
                _logger.Debug(thisClassName + ": Validating model ...");

                // Before throwing, an RS485 connection with stored params first raises the
                // lost-connection notification; other modes only throw.
                if (!_dataStorage.Connection.IsConnected)
                {
                    if (_dataStorage.Connection.Params != null && _dataStorage.Connection.Params.Mode == ConnectionMode.RS485)
                    {
                        await _connectionLostNotificationService.ConnectionLostAsync(_dataStorage.Connection.Params);
                    }
                    throw new DeviceIsNotConnectedException();
                }

                var validationResult = ValidateRequest(r);
                if (validationResult.HasErrors())
                    throw new ValidationException(validationResult);

                _logger.Debug(thisClassName + ": Validating model: Done");

                // Stays off while the module is expected to drop the link after FU_EXEC_REQ, so
                // that disconnect is not reported; the finally block turns it back on.
                _connectionLostNotificationService.Enabled = false;

                var device = _deviceFactory.GetOrCreate(_dataStorage.Connection.Params, _clientConfigCallback);

                _logger.Debug(thisClassName + ": Reading firmware stream...");

                // The whole file is read into memory because the DFU builder takes a byte array.
                byte[] bytes = null;
                using (var ms = new MemoryStream())
                {
                    r.File.CopyTo(ms);
                    bytes = ms.ToArray();
                }

                // Options depend on the modem in the stored configuration model, so DeviceInfo
                // must already be loaded.
                var options = _moduleFirmwareUpdateOptionsFunc(_dataStorage.ConfigurationModel.DeviceInfo.Modem);

                // The first value goes to the device in FU_INIT_REQ, and the second tells the
                // builder how to split the file; unsupported sizes fall back to 128.
                var (pageSize, deviceProxyPageSize) = GetPageSizeTuple(options.PageSize);

                _logger.Debug(thisClassName + ": Building DFU file...");

                var dfuFileBuilder = _dfuFileBuilderFunc(_dataStorage.ConfigurationModel.DeviceInfo.Modem);
                var dfuFile = dfuFileBuilder.Build(deviceProxyPageSize, bytes);

                _logger.Debug(thisClassName + ": Starting firmware update...");

                // Reusable command templates: state and kill expect an answer, while init and exec
                // are sent without one.
                var cmdGetState = new FirmwareDataParams
                {
                    RequestType = FirmwareRequestType.FU_STATE_REQ,
                    AnswerRequired = true
                };

                var cmdInit = new FirmwareDataParams
                {
                    RequestType = FirmwareRequestType.FU_INIT_REQ,
                    AnswerRequired = false,
                    FU_INIT_REQ = new FirmwareDataParams.FU_INIT_REQ_Params
                    {
                        FileSize = dfuFile.FileSize,
                        FileCRC = dfuFile.Crc,
                        PageSize = pageSize
                    }
                };

                var cmdKill = new FirmwareDataParams
                {
                    RequestType = FirmwareRequestType.FU_KILL_REQ,
                    AnswerRequired = true
                };

                // Exec carries the configured safety timer and a zero restart timer.
                var cmdExec = new FirmwareDataParams
                {
                    RequestType = FirmwareRequestType.FU_EXEC_REQ,
                    AnswerRequired = false,
                    FU_EXEC_REQ = new FirmwareDataParams.FU_EXEC_REQ_Params()
                    {
                        SafetyTimer = options.SafetyTimer,
                        RestartTimer = 0
                    }
                };

                await _moduleFirmwareUpdateProgressService.
                    ChangedAsync(new PercentProgress("Инициализация...", new Percent(0)));


                // Each page is estimated at DelayBetweenPagesMs plus 100 ms, in seconds, with a
                // 10% margin; e.g. 200 pages at 50 ms give 200*150/1000*1.1 = 33 s, and checking
                // is budgeted at 20% of that, 6 s.
                var timeForSendingPages = (int)(dfuFile.Pages.Count * (options.DelayBetweenPagesMs + 100) / 1000.0 * 1.1);
                var timeForCheckingPages = (int)(timeForSendingPages * 0.2);
                // With the example 33 + 6 plus WaitAfterExecSeconds 30 and WaitBootSeconds 20, the
                // total is 89; a total of zero makes the next divisions throw
                // DivideByZeroException.
                var totalWaitingTime = timeForSendingPages + timeForCheckingPages + options.WaitAfterExecSeconds + options.WaitBootSeconds;

                // Integer shares of 100: 33*100/89 = 37, 6*100/89 = 6, 30*100/89 = 33; the
                // connection phase takes the remainder (24), so the four shares sum to exactly
                // 100.
                var percentForSending = timeForSendingPages * 100 / totalWaitingTime;
                var percentForChecking = timeForCheckingPages * 100 / totalWaitingTime;
                var percentForReboot = options.WaitAfterExecSeconds * 100 / totalWaitingTime;
                var percentForConnection = 100 - (percentForSending + percentForChecking
                                                                       + percentForReboot);

                _logger.Debug(thisClassName + ": Requesting state...");

                // Any state other than IDLE is cleared with FU_KILL_REQ before FU_INIT_REQ is
                // sent.
                var state = await _deviceProxyService.WriteFirmwareAsyc(device, r.Password, cmdGetState);
                if (!state.IsOk)
                    throw new ModuleFirmwareUpdateException(state.ErrorMessage);

                _logger.Debug(thisClassName + ": State is " + Enum.GetName(typeof(DFUStatus), state.Params.FU_STATE_RSP.Status));

                if (state.Params.FU_STATE_RSP.Status != DFUStatus.IDLE)
                {
                    _logger.Debug(thisClassName + ": Not in IDLE state -> kill...");
                    var killResult = await _deviceProxyService.WriteFirmwareAsyc(device, r.Password, cmdKill);
                    if (!killResult.IsOk)
                        throw new ModuleFirmwareUpdateException(killResult.ErrorMessage);
                }

                // Short pauses between commands; cancelling the token here throws, which reaches
                // the outer catch like any other failure.
                await Task.Delay(100, cancellationToken);

                _logger.Debug(thisClassName + ": Initializing request...");

                var initResult = await _deviceProxyService.WriteFirmwareAsyc(device, r.Password, cmdInit);
                if (!initResult.IsOk)
                    throw new ModuleFirmwareUpdateException(initResult.ErrorMessage);

                await Task.Delay(100, cancellationToken);

                // Progress for page i is i*percentForSending/Count, e.g. page index 100 of 200
                // with a 37% share reports 18%.
                for (var pageIndex = 0; pageIndex < dfuFile.Pages.Count; pageIndex++)
                {
                    await _moduleFirmwareUpdateProgressService.
                                ChangedAsync(new PercentProgress($"Загрузка страницы {pageIndex + 1} из {dfuFile.Pages.Count}...", new Percent((byte)(pageIndex * percentForSending / dfuFile.Pages.Count))));



                    _logger.Debug($"{thisClassName}: Sending page index {pageIndex} ({pageIndex + 1} of {dfuFile.Pages.Count})...");
                    // Uploads go without an answer, so their delivery is only confirmed later
                    // through state checks and the missing-page list.
                    var fuDataUploadResult = await _deviceProxyService.WriteFirmwareAsyc(device, r.Password, GetFuDataUploadCommand((uint)pageIndex, dfuFile.Pages[pageIndex]));
                    if (!fuDataUploadResult.IsOk)
                        throw new ModuleFirmwareUpdateException(fuDataUploadResult.ErrorMessage);

                    await Task.Delay(options.DelayBetweenPagesMs, cancellationToken);

                    // Checks after every CheckStateEvery-th page (counting from one); only
                    // EXCEPTION aborts here, any other state continues the upload. A
                    // CheckStateEvery of zero throws DivideByZeroException.
                    if ((pageIndex + 1) % options.CheckStateEvery == 0)
                    {
                        _logger.Debug($"{thisClassName}: Requesting state (every {options.CheckStateEvery} page)...");
                        state = await _deviceProxyService.WriteFirmwareAsyc(device, r.Password, cmdGetState);
                        if (!state.IsOk)
                            throw new ModuleFirmwareUpdateException(state.ErrorMessage);

                        _logger.Debug(thisClassName + ": State is " + Enum.GetName(typeof(DFUStatus), state.Params.FU_STATE_RSP.Status));

                        if (state.Params.FU_STATE_RSP.Status == DFUStatus.EXCEPTION)
                            throw new ModuleFirmwareUpdateException($"Загрузка прервана из-за ошибки(Статус {Enum.GetName(typeof(DFUStatus), state.Params.FU_STATE_RSP.Status)})");
                    }
                }

                await _moduleFirmwareUpdateProgressService.
                                ChangedAsync(new PercentProgress("Проверка загруженных страниц...", new Percent((byte)percentForSending)));

                // Each round queries state: COMPLETE ends the loop, anything but RECEIVING aborts,
                // and RECEIVING after PagesResendAttempts resend rounds aborts; with 3 attempts
                // that is at most 3 miss requests and 4 state queries.
                var timesToTry = options.PagesResendAttempts;
                for (byte tryNumber = 1; ; tryNumber++)
                {
                    _logger.Debug(thisClassName + ": Requesting state...");

                    state = await _deviceProxyService.WriteFirmwareAsyc(device, r.Password, cmdGetState);
                    if (!state.IsOk)
                        throw new ModuleFirmwareUpdateException(state.ErrorMessage);

                    _logger.Debug(thisClassName + ": State is " + Enum.GetName(typeof(DFUStatus), state.Params.FU_STATE_RSP.Status));

                    if (state.Params.FU_STATE_RSP.Status == DFUStatus.COMPLETE)
                    {
                        break;
                    }

                    if (state.Params.FU_STATE_RSP.Status != DFUStatus.RECEIVING)
                    {
                        throw new ModuleFirmwareUpdateException($"Дозагрузка страниц невозможна. Ожидаемый статус RECEIVING, Фактический статус {Enum.GetName(typeof(DFUStatus), state.Params.FU_STATE_RSP.Status)}");
                    }

                    if (tryNumber > timesToTry)
                    {
                        throw new ModuleFirmwareUpdateException($"Загрузка прошивки не завершена. Ожидаемый статус COMPLETE, Фактический статус {Enum.GetName(typeof(DFUStatus), state.Params.FU_STATE_RSP.Status)}");
                    }


                    {

                        _logger.Debug($"{thisClassName}: Requesting missing pages (attempt {tryNumber})...");

                        // The miss request always starts from page 0, so the device reports its
                        // list from the first page.
                        var missingPagesRequest = GetFuMissReqCommand(0);

                        var missResult = await _deviceProxyService.WriteFirmwareAsyc(device, r.Password, missingPagesRequest);

                        if (!missResult.IsOk)
                            throw new ModuleFirmwareUpdateException(missResult.ErrorMessage);

                        var receivedPagesCount = missResult.Params.FU_MISS_LIST.ReceivedPagesCount;
                        // Pages are resent only when the device has received fewer than the file
                        // holds; otherwise the next round just queries state again.
                        if (receivedPagesCount < dfuFile.Pages.Count)
                        {
                            _logger.Warn($"{thisClassName}: Found {dfuFile.Pages.Count - receivedPagesCount} " +
                                     "missed pages -> ReSending...");

                            for (var i = 0; i < missResult.Params.FU_MISS_LIST.PagesNumbers.Length; i++)
                            {
                                // Reported numbers index dfuFile.Pages directly, so they must be
                                // zero-based indices within the built file.
                                var index = missResult.Params.FU_MISS_LIST.PagesNumbers[i];
                                await _moduleFirmwareUpdateProgressService.
                                        ChangedAsync(new PercentProgress($"Повторная загрузка страницы {index} ({i + 1} из {missResult.Params.FU_MISS_LIST.PagesNumbers.Length})...", new Percent((byte)(percentForSending + (byte)((i * percentForChecking) / missResult.Params.FU_MISS_LIST.PagesNumbers.Length)))));

                                _logger.Debug($"{thisClassName}: ReSending page with index {index}...");
                                var reSendResult = await _deviceProxyService.WriteFirmwareAsyc(device, r.Password, GetFuDataUploadCommand(index, dfuFile.Pages[(int)index]));
                                if (!reSendResult.IsOk)
                                    throw new ModuleFirmwareUpdateException(reSendResult.ErrorMessage);

                                await Task.Delay(options.DelayBetweenPagesMs, cancellationToken);
                            }

                        }
                    }
                }

                await _moduleFirmwareUpdateProgressService.
                                ChangedAsync(new PercentProgress("Установка обновлённой прошивки...", new Percent((byte)(percentForSending + percentForChecking))));

                // Sent only after COMPLETE, so the device has confirmed every page before
                // execution.
                await Task.Delay(100, cancellationToken);

                _logger.Debug(thisClassName + ": Executing uploaded firmware...");

                var cmdResult = await _deviceProxyService.WriteFirmwareAsyc(device, r.Password, cmdExec);
                if (!cmdResult.IsOk)
                    throw new ModuleFirmwareUpdateException(cmdResult.ErrorMessage);

                _logger.Debug($"{thisClassName}: Waiting for disconnect ( timeout = {options.WaitAfterExecSeconds} secs) ... ");

                // Polls once a second for up to WaitAfterExecSeconds; a lost connection ends the
                // wait early without counting that second, otherwise progress moves through the
                // reboot share.
                var seconds = 0;
                while (true)
                {
                    await Task.Delay(1000, cancellationToken);

                    if (_dataStorage.Connection.IsLostConnection)
                    {
                        _logger.Debug(thisClassName + ": Connection was lost. Break waiting task");
                        break;
                    }
                    else
                        seconds++;

                    await _moduleFirmwareUpdateProgressService.
                                    ChangedAsync(new PercentProgress("Установка обновлённой прошивки...", new Percent((byte)(percentForSending + percentForChecking + (seconds * percentForReboot / options.WaitAfterExecSeconds)))));

                    if (seconds >= options.WaitAfterExecSeconds)
                    {
                        break;
                    }
                }

                // On RS485 a disconnect after exec is expected; if none was seen during the wait,
                // the module is treated as unresponsive. Other modes continue regardless.
                if (_dataStorage.Connection?.Params?.Mode == ConnectionMode.RS485 && !_dataStorage.Connection.IsLostConnection)
                    throw new BusinessLogicException("Модуль не отвечает. Восстановите подключение и попробуйте ещё раз");

                await _moduleFirmwareUpdateProgressService.
                                ChangedAsync(new PercentProgress("Перезагрузка модуля...", new Percent((byte)(percentForSending + percentForChecking + percentForReboot))));

                _logger.Debug($"{thisClassName}: Waiting {options.WaitBootSeconds} secs for booting  ... ");
                seconds = 0;
                // Fixed boot wait with no early exit; progress fills the connection share second
                // by second.
                while (true)
                {
                    await Task.Delay(1000, cancellationToken);
                    seconds++;

                    await _moduleFirmwareUpdateProgressService.
                                    ChangedAsync(new PercentProgress("Перезагрузка модуля...", new Percent((byte)(percentForSending + percentForChecking + percentForReboot + (seconds * percentForConnection / options.WaitBootSeconds)))));

                    if (seconds >= options.WaitBootSeconds)
                        break;
                }
                _logger.Debug($"{thisClassName}: Waiting {options.WaitBootSeconds} secs for booting: Done");


                await _moduleFirmwareUpdateProgressService.
                                ChangedAsync(new PercentProgress("Подключение к модулю...", new Percent(100)));

                // For NIDD the cached device is dropped and the code waits the configured SCEF
                // delay so that reconnecting builds a fresh device.
                if (_dataStorage.Connection.Params.Mode == ConnectionMode.NIDD)
                {
                    _deviceFactory.Destroy();
                    await Task.Delay(_connectionOptions.Value.ScefWaitAfterReboot * 1000);
                }

                // At most two connect attempts; attempt is incremented in the loop test, so after
                // the first failure it is 2 (reported as "attempt 2") and after the second it is
                // 3, which rethrows.
                var numberOfAttempts = (byte)2;

                byte attempt = 1;
                while (attempt++ <= numberOfAttempts)
                {
                    try
                    {
                        _logger.Debug(thisClassName + ": Running Connect command after reboot... ");
                        // The new connection is built from the stored params via
                        // ToConnectCommandModel, reusing the mode and settings of the session that
                        // was updated.
                        await _mediator.Send(new ConnectCommand() { Model = _dataStorage.Connection.Params.ToConnectCommandModel() }, cancellationToken);
                        _logger.Debug(thisClassName + ": Running Connect command after reboot: Done ");
                        break;
                    }
                    catch (Exception)
                    {
                        if (attempt > numberOfAttempts)
                        {
                            throw;
                        }
                        else
                        {
                            await _moduleFirmwareUpdateProgressService.
                            ChangedAsync(new PercentProgress($"Подключение к модулю (попытка {attempt})...", new Percent(100)));
                        }
                    }
                }

                _logger.Info(thisClassName + ": Done");
                return Unit.Value;
            }
            catch (Exception ex)
            {
                // On any failure, including validation and the not-connected check, an RS485
                // connection is recorded as Lost in storage before logging and rethrowing.
                if (_dataStorage.Connection?.Params?.Mode == ConnectionMode.RS485)
                    _dataStorage.UpdateConnection(Connection.Lost(_dataStorage.Connection));

                _logger.Error(ex, thisClassName + ": Error: " + ex.Message);

                throw;
            }
            finally
            {
                // Runs on every exit path, including failures before notifications were disabled.
                _connectionLostNotificationService.Enabled = true;
            }
        }

        /// <summary>
        /// Collects every error rather than stopping at the first: the password must be non-blank
        /// and the file non-null and non-empty.
        /// </summary>
        private ValidationResult ValidateRequest(FirmwareFileUpdateCommand r)
        {
            var result = new ValidationResult();

            if (string.IsNullOrWhiteSpace(r.Password))
            {
                result.Add(nameof(r.Password), "Required");
            }

            if (r.File == null || r.File.Length == 0)
            {
                result.Add(nameof(r.File), "Required");
            }

            return result;
        }

        /// <summary>
        /// Maps a configured byte size to the protocol enum and the builder enum; a size outside
        /// the table, e.g. 2048, silently yields the 128 pair.
        /// </summary>
        internal static (FwPageSize, PageSize) GetPageSizeTuple(ushort optionsPageSize)
        {
            ushort defaultPageSizeKey = 128;

            Dictionary<ushort, (FwPageSize, PageSize)> sizes = new Dictionary<ushort, (FwPageSize, PageSize)>
            {
                { 128, (FwPageSize.PAGESIZE_128, PageSize.Size128) },
                { 256, (FwPageSize.PAGESIZE_256, PageSize.Size256) },
                { 512, (FwPageSize.PAGESIZE_512, PageSize.Size512) },
                { 1024, (FwPageSize.PAGESIZE_1024, PageSize.Size1024) },
                { 4096, (FwPageSize.PAGESIZE_4096, PageSize.Size4096) },
                { 8192, (FwPageSize.PAGESIZE_8192, PageSize.Size8192) }
            };

            return !sizes.ContainsKey(optionsPageSize) ?
                sizes[defaultPageSizeKey] : sizes[optionsPageSize];
        }

        /// <summary>
        /// Builds a fire-and-forget FU_DATA command carrying one page and its index, used both for
        /// the first pass and for resends.
        /// </summary>
        internal static FirmwareDataParams GetFuDataUploadCommand(uint pageIndex, byte[] pageData)
        {
            return new FirmwareDataParams
            {
                RequestType = FirmwareRequestType.FU_DATA,
                AnswerRequired = false,
                FU_DATA = new FirmwareDataParams.FU_DATA_Params()
                {
                    PageIndex = pageIndex,
                    PageData = pageData
                }
            };
        }

        /// <summary>
        /// Builds FU_MISS_REQ with an answer required, because its reply carries ReceivedPagesCount
        /// and the missing page numbers that drive resending.
        /// </summary>
        internal static FirmwareDataParams GetFuMissReqCommand(uint fromPage)
        {
            return new FirmwareDataParams
            {
                RequestType = FirmwareRequestType.FU_MISS_REQ,
                AnswerRequired = true,
                FU_MISS_REQ = new FirmwareDataParams.FU_MISS_REQ_Params()
                {
                    PageIndex = fromPage
                }
            };
        }
    }
}
