using Microsoft.Extensions.Options;
using Syretec.LpWan.Configurator.Options;

namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>A new DeviceProxyService for each device operation, with no connection-lost handling.</summary>
    public class DeviceProxyServiceFactory : IDeviceProxyServiceFactory
    {
        private readonly IOptions<ConnectionOptions> _connectionOptions;
        private readonly Logging.ILogger _logger;

        public DeviceProxyServiceFactory(IOptions<ConnectionOptions> connectionOptions, Logging.ILogger logger)
        {
            _connectionOptions = connectionOptions;
            _logger = logger;
        }

        public DeviceProxyService Create()
        {
            // Every call builds a new service, but the options and logger are shared by all
            // services it creates.
            return new DeviceProxyService(new EmptyConnectionLostHandler(), _connectionOptions, _logger);
        }
    }
}
