using Syretec.LpWan.Configurator.Domain;

namespace Syretec.LpWan.Configurator.Repository
{
    /// <summary>
    /// In-memory session state, registered as a singleton.
    /// </summary>
    public class DataStorage : IDataStorage
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Starts as not connected.
        /// </summary>
        private Connection _connection = Connection.NotConnected();

        public Connection Connection
        {
            get { lock (_lock) return _connection; }
        }

        public ConfigurationModel ConfigurationModel { get; set; }

        public void UpdateConnection(Connection connection)
        {
            // The Connection is replaced as a whole, so readers see either the old or the new one.
            lock (_lock) _connection = connection;
        }
    }
}
