/*
 * Reacts to a lost link. When the stored connection still reports being connected, it builds a
 * lost-state connection from it with Domain.Connection.Lost, saves that connection back to
 * storage, and starts the lost-connection notification with the new connection's parameters.
 */
using System;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Repository;

namespace Syretec.LpWan.Configurator.Services
{
    public class ConnectionLostHandler: IConnectionLostHandler
    {
        private readonly IConnectionLostNotificationService _connectionLostNotificationService;
        private readonly IDataStorage _dataStorage;
        private readonly ILogger _logger;

        public ConnectionLostHandler(IConnectionLostNotificationService connectionLostNotificationService, IDataStorage dataStorage, ILogger logger)
        {
            _connectionLostNotificationService = connectionLostNotificationService ?? throw new ArgumentNullException(nameof(connectionLostNotificationService));
            _dataStorage = dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Handle()
        {
            _logger.Debug("ConnectionLostHandler.Handle");
            // When the stored connection is already not connected, nothing is stored and no
            // notification is sent.
            if (_dataStorage.Connection.IsConnected)
            {
                var connection = Domain.Connection.Lost(_dataStorage.Connection);
                _dataStorage.UpdateConnection(connection);
                // The notification receives the parameters of the connection just saved, so
                // listeners see the same state that storage now holds.
                _connectionLostNotificationService.ConnectionLostAsync(connection.Params);
            }
        }
    }
}
