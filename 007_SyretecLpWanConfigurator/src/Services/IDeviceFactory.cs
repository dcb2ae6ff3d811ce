using Syretec.LpWan.Configurator.Domain;
using Syretec.Mercury.LpWan.Client;

namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>
    /// Hands out devices per connection; Destroy releases the current one.
    /// </summary>
    public interface IDeviceFactory
    {
        IDevice GetOrCreate(Connection.ParamsModel connectionParams, IClientConfigCallback clientConfigCallback);
        /// <summary>
        /// ConnectHandler calls this before connecting with different parameters.
        /// </summary>
        void Destroy();
    }
}
