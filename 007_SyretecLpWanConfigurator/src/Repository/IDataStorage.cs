using Syretec.LpWan.Configurator.Domain;

namespace Syretec.LpWan.Configurator.Repository
{
    /// <summary>
    /// The state of the current session: the connection and the configuration read from the module.
    /// </summary>
    public interface IDataStorage
    {
        Connection Connection { get; }
        ConfigurationModel ConfigurationModel { get; set; }
        void UpdateConnection(Connection connection);
    }
}
