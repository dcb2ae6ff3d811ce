using Syretec.LpWan.Configurator.Domain;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>
    /// Apply writes through Serialize and stores the module's read-back through Deserialize.
    /// </summary>
    public interface IProtocolParamsSerializer
    {
        ConfigParams[] Serialize(ConfigurationModel configuration);
        ConfigurationModel Deserialize(ConfigParams[] configParams);
    }
}
