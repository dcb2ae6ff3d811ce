/*
 * Relays loss of connection to the WAN module to the client through ConnectionHub, which sends a
 * "ConnectionLost" message carrying the connection parameters. Setting Enabled switches these
 * notifications off.
 */
using static Syretec.LpWan.Configurator.Domain.Connection;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.WebApp.Hubs;
using System;
using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.WebApp.Services
{
    /// <summary>
    /// Сервис для обработки событий обрыва связи с WAN модулем
    /// </summary>
    public class SignalRConnectionLostNotificationService : IConnectionLostNotificationService
    {
        private readonly ConnectionHub _connectionHub;

        /// <summary>
        /// Подключено
        /// </summary>
        public bool Enabled { get; set; }

        public SignalRConnectionLostNotificationService(ConnectionHub connectionHub)
        {
            // Notifications are on by default; while Enabled is false, ConnectionLostAsync returns
            // without calling the hub.
            Enabled = true;
            _connectionHub = connectionHub ?? throw new ArgumentNullException(nameof(connectionHub));
        }

        public async Task ConnectionLostAsync(ParamsModel connectionParams)
        {
            if (Enabled)
            {
                await _connectionHub.ConnectionLost(connectionParams);
            }
        }
    }
}
