using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Options;
using Syretec.LpWan.Configurator.Application.Services;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository;
using Syretec.LpWan.Configurator.Services;
using Syretec.Mercury.LpWan.Client;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Application.Commands
{
    /// <summary>
    /// Opens the module with the given connection parameters, reads its configuration and keeps
    /// both in the data storage.
    /// </summary>
    public class ConnectCommand : IRequest
    {
        public ConnectCommandModel Model { get; set; }
    }

    /// <summary>The fields of Connection.ParamsModel, as the front end sends them.</summary>
    public class ConnectCommandModel
    {
        /// <summary>
        /// Selects which of the fields below ToParamsModel uses.
        /// </summary>
        public ConnectionMode Mode { get; set; }
        public string Port { get; set; }
        public OpticalPortMeterType MeterType { get; set; }
        public int MeterAddress { get; set; }
        public string MeterPassword { get; set; }
        public bool MeterPasswordHex { get; set; }
        public bool Dtr { get; set; }
        public bool Rts { get; set; }
        public int TransparentModePortNumber { get; set; }
        public string NotificationUri { get; set; }
        public string ScsAsId { get; set; }
        public string ConfigurationId { get; set; }
        public string ExternalId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>In SingleDevice mode: the device's configuration as already read over SCEF.</summary>
        public ConfigParams[] ConfigParams { get; set; }

        /// <summary>
        /// RS485 needs only the port, and OptoPort adds the meter settings. Every other mode uses
        /// only the network fields (notification URI, SCS/AS id, configuration id, credentials,
        /// external id).
        /// </summary>
        public Connection.ParamsModel ToParamsModel()
        {
            switch (Mode)
            {
                case ConnectionMode.RS485:
                    return new Connection.ParamsModel(Port);
                case ConnectionMode.OptoPort:
                    return new Connection.ParamsModel(Port, MeterType, MeterAddress, MeterPassword, MeterPasswordHex, Dtr, Rts, TransparentModePortNumber);
                default:
                    return new Connection.ParamsModel(NotificationUri, ScsAsId, ConfigurationId, Username, Password, ExternalId);
            }
        }
    }

    public static class ConnectCommandModelExtensions
    {
        /// <summary>
        /// Reverse of ToParamsModel. ConfigParams is not carried over and stays null.
        /// </summary>
        public static ConnectCommandModel ToConnectCommandModel(this Connection.ParamsModel p)
        {
            return new ConnectCommandModel
            {
                Mode = p.Mode,
                Port = p.Port,
                MeterType = p.MeterType,
                MeterAddress = p.MeterAddress,
                MeterPassword = p.MeterPassword,
                MeterPasswordHex = p.MeterPasswordHex,
                Dtr = p.Dtr,
                Rts = p.Rts,
                TransparentModePortNumber = p.TransparentModePortNumber,
                NotificationUri = p.NotificationUri,
                ScsAsId = p.ScsAsId,
                ConfigurationId = p.ConfigurationId,
                ExternalId = p.ExternalId,
                Username = p.Username,
                Password = p.Password
            };
        }
    }

    public class ConnectHandler : IRequestHandler<ConnectCommand>
    {
        private readonly IDataStorage _dataStorage;
        private readonly IDeviceFactory _deviceFactory;
        private readonly IDeviceProxyService _deviceProxyService;
        private readonly IClientConfigCallback _clientConfigCallback;
        private readonly IProtocolParamsSerializer _protocolParamsSerializer;
        private readonly IMercuryFacade _mercuryFacade;
        private readonly ISpodesFacade _spodesFacade;
        private readonly IOptions<ConnectionOptions> _connectionOptions;
        private readonly ILogger _logger;

        public ConnectHandler(IDataStorage dataStorage, IDeviceFactory deviceFactory, IDeviceProxyService deviceProxyService,
            IClientConfigCallback clientConfigCallback, IProtocolParamsSerializer protocolParamsSerializer,
            IMercuryFacade mercuryFacade, ISpodesFacade spodesFacade, IOptions<ConnectionOptions> connectionOptions, ILogger logger)
        {
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            _deviceFactory = deviceFactory ?? throw new ArgumentNullException(nameof(deviceFactory));
            _deviceProxyService = deviceProxyService ?? throw new ArgumentNullException(nameof(deviceProxyService));
            _clientConfigCallback = clientConfigCallback ?? throw new ArgumentNullException(nameof(clientConfigCallback));
            _protocolParamsSerializer = protocolParamsSerializer ?? throw new ArgumentNullException(nameof(protocolParamsSerializer));
            _mercuryFacade = mercuryFacade ?? throw new ArgumentNullException(nameof(mercuryFacade));
            _spodesFacade = spodesFacade ?? throw new ArgumentNullException(nameof(spodesFacade));
            _connectionOptions = connectionOptions ?? throw new ArgumentNullException(nameof(connectionOptions));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<Unit> Handle(ConnectCommand request, CancellationToken cancellationToken)
        {
            var logPrefix = GetType().Name;
            var @params = request.Model.ToParamsModel();
            _logger.Info($"{logPrefix}: Connecting ({@params.Mode}, {@params.Port}) ...");

            // A device built for other parameters is let go first.
            if (_dataStorage.Connection.Params != null && !_dataStorage.Connection.Params.Equals(@params))
                _deviceFactory.Destroy();

            if (@params.Mode == ConnectionMode.OptoPort)
            {
                // The meter on the optical port is switched to transparent mode towards the module;
                // until the module answers, nothing is connected.
                _dataStorage.UpdateConnection(Connection.NotConnected(@params));
                var options = _connectionOptions.Value;
                // A hex password (e.g. 313131313131) stands for the bytes it spells.
                var meterPassword = @params.MeterPasswordHex
                    ? ProtocolHelper.TextEncoding.GetString(Convert.FromHexString(@params.MeterPassword))
                    : @params.MeterPassword;
                // The optical port always runs at 9600 baud, 8 data bits, no parity and one stop
                // bit. Only the port, password, address and the DTR/RTS lines vary.
                var connection = new OptoPortConnection(@params.Port, 9600, 8, PortParity.None, PortStopBits.One,
                    meterPassword, @params.MeterAddress, @params.Dtr, @params.Rts);
                // Spodes meters go through the Spodes facade; every other type goes through the
                // Mercury one.
                IOptoPortMeterFacade facade = @params.MeterType == OpticalPortMeterType.Spodes ? _spodesFacade : _mercuryFacade;
                // A failed meter login leaves the connection stored as not connected.
                if (!await facade.ConnectAsync(connection))
                    throw new BusinessLogicException("Нет связи со счётчиком");
                await facade.SetupTransparentModeAsync(@params.TransparentModePortNumber, options.TransparentModeDuration, options.TransparentModeIdleTimeout);
                // The meter session is closed before the module is reached through the same port.
                await facade.CloseAsync();
            }

            IDevice device = _deviceFactory.GetOrCreate(@params, _clientConfigCallback);
            ConfigParams[] configParams = request.Model.ConfigParams;
            // When ConfigParams is supplied (already read over SCEF), the module is not contacted;
            // otherwise ConnectAsync reads it.
            if (configParams == null)
            {
                var result = await _deviceProxyService.ConnectAsync(device, _connectionOptions.Value.Timeout);
                if (!result.IsOk)
                {
                    // On failure the new parameters are stored as not connected, so an earlier
                    // connection is no longer reported.
                    _dataStorage.UpdateConnection(Connection.NotConnected(@params));
                    throw new BusinessLogicException(result.ErrorMessage ?? "Нет связи с модулем");
                }
                configParams = result.ConfigParams;
            }

            // The configuration is stored before the state becomes Connected, so Connected is
            // never seen without a model.
            _dataStorage.ConfigurationModel = _protocolParamsSerializer.Deserialize(configParams);
            _dataStorage.UpdateConnection(Connection.Connected(@params, null));
            _logger.Info($"{logPrefix}: Connected");
            return Unit.Value;
        }
    }
}
