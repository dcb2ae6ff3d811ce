namespace Syretec.LpWan.Configurator.Application.Queries
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using MediatR;
    using Syretec.LpWan.Configurator.Domain;
    using Syretec.LpWan.Configurator.Exceptions;
    using Syretec.LpWan.Configurator.Repository;
    using Syretec.LpWan.Configurator.Services;
    using Syretec.Mercury.LpWan.Client;
    using Syretec.Mercury.LpWan.Protocol;

    /// <summary>The connection and the module it reaches.</summary>
    public class DevicesStatusModel
    {
        public bool IsConnected { get; set; }
        public ConnectionMode? Mode { get; set; }
        public string Port { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public ConnectionAlert Alert { get; set; }
    }

    public class StatusQuery : IRequest<DevicesStatusModel>
    {
    }

    public class StatusHandler : IRequestHandler<StatusQuery, DevicesStatusModel>
    {
        private readonly IDataStorage _dataStorage;

        public StatusHandler(IDataStorage dataStorage)
        {
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
        }

        /// <summary>
        /// Never throws when disconnected; it reports the stored state as it is. DeviceInfo is
        /// given only while connected, so module details from an earlier session are not shown
        /// after a disconnect. Mode and Port are null when no parameters are stored, and Alert is
        /// passed on either way.
        /// </summary>
        public Task<DevicesStatusModel> Handle(StatusQuery request, CancellationToken cancellationToken)
        {
            var connection = _dataStorage.Connection;
            return Task.FromResult(new DevicesStatusModel
            {
                IsConnected = connection.IsConnected,
                Mode = connection.Params?.Mode,
                Port = connection.Params?.Port,
                DeviceInfo = connection.IsConnected ? _dataStorage.ConfigurationModel?.DeviceInfo : null,
                Alert = connection.Alert
            });
        }
    }

    /// <summary>The modem's answers to the status commands (signal quality, network registration).</summary>
    public class ModemStatusModel
    {
        public string SignalQuality { get; set; }
        public string RegistrationStatus { get; set; }
    }

    public class ModemStatusQuery : IRequest<ModemStatusModel>
    {
    }

    /// <summary>A free AT command sent to the modem, and its answer.</summary>
    public class ModemCommandQuery : IRequest<ModemCommandQueryModel>
    {
        public string Command { get; set; }
    }

    public class ModemCommandQueryModel
    {
        public string Answer { get; set; }
    }

    /// <summary>The state of a meter behind the module.</summary>
    public class MeterStatusQuery : IRequest<StatusModel>
    {
        /// <summary>
        /// Meter 1 is asked when the request gives no number.
        /// </summary>
        public byte MeterNumber { get; set; } = 1;
    }

    public class StatusModel
    {
        public string Serial { get; set; }
        public DateTime? MeterTime { get; set; }
        public MeterStateParams? State { get; set; }
    }

    /// <summary>Runs the status commands on the connected module.</summary>
    public class DeviceStatusHandler :
        IRequestHandler<ModemStatusQuery, ModemStatusModel>,
        IRequestHandler<ModemCommandQuery, ModemCommandQueryModel>,
        IRequestHandler<MeterStatusQuery, StatusModel>
    {
        private readonly IDataStorage _dataStorage;
        private readonly IDeviceFactory _deviceFactory;
        private readonly IDeviceProxyService _deviceProxyService;
        private readonly IClientConfigCallback _clientConfigCallback;

        public DeviceStatusHandler(IDataStorage dataStorage, IDeviceFactory deviceFactory, IDeviceProxyService deviceProxyService, IClientConfigCallback clientConfigCallback)
        {
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            _deviceFactory = deviceFactory ?? throw new ArgumentNullException(nameof(deviceFactory));
            _deviceProxyService = deviceProxyService ?? throw new ArgumentNullException(nameof(deviceProxyService));
            _clientConfigCallback = clientConfigCallback ?? throw new ArgumentNullException(nameof(clientConfigCallback));
        }

        /// <summary>
        /// Every handler here goes through this check first, so a disconnected module gives
        /// DeviceIsNotConnectedException before any device is built. The device comes from the
        /// factory by the current connection parameters.
        /// </summary>
        private IDevice Device()
        {
            if (!_dataStorage.Connection.IsConnected)
                throw new DeviceIsNotConnectedException();
            return _deviceFactory.GetOrCreate(_dataStorage.Connection.Params, _clientConfigCallback);
        }

        /// <summary>
        /// A failed command becomes a BusinessLogicException carrying the module's error message;
        /// only a successful answer is returned.
        /// </summary>
        private async Task<string> Exec(IDevice device, string command)
        {
            var result = await _deviceProxyService.ExecModemCommandAsync(device, command);
            if (!result.IsOk)
                throw new BusinessLogicException(result.ErrorMessage);
            return result.Answer;
        }

        /// <summary>
        /// The two commands run one after the other on the same device; if the signal query fails,
        /// the registration query is never sent.
        /// </summary>
        public async Task<ModemStatusModel> Handle(ModemStatusQuery request, CancellationToken cancellationToken)
        {
            var device = Device();
            return new ModemStatusModel
            {
                SignalQuality = await Exec(device, "AT+CSQ"),
                RegistrationStatus = await Exec(device, "AT+CEREG?")
            };
        }

        public async Task<ModemCommandQueryModel> Handle(ModemCommandQuery request, CancellationToken cancellationToken)
        {
            // Checked before the connection, so an empty or blank command is a validation error
            // even when no module is connected. Any other command is sent as given.
            if (string.IsNullOrWhiteSpace(request.Command))
                throw new ValidationException(nameof(request.Command), "Required");
            return new ModemCommandQueryModel { Answer = await Exec(Device(), request.Command) };
        }

        public async Task<StatusModel> Handle(MeterStatusQuery request, CancellationToken cancellationToken)
        {
            // A failed meter read is turned into a BusinessLogicException, as for modem commands.
            var result = await _deviceProxyService.ReadMeterStatusAsync(Device(), request.MeterNumber);
            if (!result.IsOk)
                throw new BusinessLogicException(result.ErrorMessage);
            return new StatusModel { Serial = result.Serial, MeterTime = result.DateMeter, State = result.Params };
        }
    }
}
