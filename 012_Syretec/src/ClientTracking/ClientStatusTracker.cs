/*
 * Tracks router-reported clients by finding each one by local port, updating traffic counters,
 * status or signal data in storage, then pushing change notifications. ReportClientEvent adds byte
 * counts, ReportStatus applies status changes and may borrow missing RSSI or IP values from a
 * stored client with the same serial number, and ReportClientType adds or refreshes unknown
 * clients on an external port. Every path saves before notifying; only the unknown-client path
 * takes the lock and checks the trial client limit.
 */
using System;
using System.Linq;
using Syretec.PaD.Domain;
using Syretec.PaD.Logging;
using Syretec.PaD.Repository;
using Syretec.PaD.WebApp.Syretec.PaD.Services;
using Syretec.ServerRouter;
using Syretec.ServerRouter.Description;
using ClientNotifications2;
using RouterEvents;
using ClientMonitoring;

namespace ClientTracking
{
    class ClientStatusTracker : ClientMonitorBase, IRouterEventSink
    {
        /// <summary>
        /// Guards the find-then-add of unknown clients so concurrent reports to this instance for
        /// one port and serial number do not both pass the null check.
        /// </summary>
        private readonly object synchro = new object();
        private readonly IDataStorage dataStorage;
        private readonly ILogger logger;
        private readonly IClientNotifier clientNotifier;
        private readonly ITrialVersionService trialVersionService;


        public ClientStatusTracker(IDataStorage dataStorage, ILogger logger, IClientNotifier clientNotifier, ITrialVersionService limitationService)
        {
            if (dataStorage == null) throw new ArgumentNullException(nameof(dataStorage));
            this.dataStorage = dataStorage;
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.clientNotifier = clientNotifier ?? throw new ArgumentNullException(nameof(clientNotifier));
            this.trialVersionService = limitationService ?? throw new ArgumentNullException(nameof(limitationService));
        }

        /// <summary>
        /// A positive length from SalaveDevice raises received bytes and from Router raises sent
        /// bytes, e.g. 512 from Router adds 512 to sent; a non-positive port, an unknown port, any
        /// other source or a length of zero or less changes nothing.
        /// </summary>
        public void ReportClientEvent(int port, ClientEventArgs source, int length)
        {
            if (port <= 0)
                return;

            Client client = dataStorage.FindClientByLocalPort(port);
            if (client == null)
            {
                logger.Warn($"MessageSent(): Client with port {port} not found!");
                return;
            }

            bool save = false;
            if(source == ClientEventArgs.SalaveDevice && length > 0)
            {
                client.IncrementReceivedBytes(length);
                save = true;
            }
            else if(source == ClientEventArgs.Router && length > 0)
            {
                client.IncrementSentBytes(length);
                save = true;
            }

            if (save)
            {
                dataStorage.UpdateClient(client);
                clientNotifier.Changed(client);
            }
        }

        public void ReportStatus(EClientStatus status, string rssi, string iptest, int localPort)
        {
            // Обрабатываем события только для известных устройств
            if (localPort <= 0)
                return;

            string method = "StatusChanged()";
            logger.Debug(string.Format("{0} status={1}, rssi={2}, iptest={3}, localPort={4}", method, status.ToString(), rssi, iptest, localPort));

            Client client = dataStorage.FindClientByLocalPort(localPort);
            if (client == null)
            {
                logger.Warn(string.Format("{0}: Client with port {1} not found!", method, localPort));
                return;
            }

            // An unchanged status returns early, so new RSSI or IP values sent with the same
            // status are not stored.
            if (client.Status == status)
                return;

            // On connect with missing RSSI or IP test on an R2 port, the first stored client with
            // the same serial number and either value fills only the missing ones.
            if (status == EClientStatus.Connected && (string.IsNullOrWhiteSpace(iptest) || string.IsNullOrWhiteSpace(rssi)))
            {
                var externalPort = dataStorage.FindExternalPortByPortNumber(client.ExternalPortNumber);
                if (externalPort.ClientType == R2ClientType.R2)
                {
                    Client knownClient = dataStorage.Clients.FirstOrDefault(c => c.SerialNumber == client.SerialNumber && (!string.IsNullOrWhiteSpace(c.Ip) || !string.IsNullOrWhiteSpace(c.RSSI)));
                    if (knownClient != null)
                    {
                        if (string.IsNullOrWhiteSpace(rssi))
                            rssi = knownClient.RSSI;
                        if (string.IsNullOrWhiteSpace(iptest))
                            iptest = knownClient.Ip;
                    }
                }
            }

            // The client is saved before notifying, and the external port is looked up again to
            // broadcast its client count when it exists.
            client.UpdateStatus(status, iptest, rssi);
            dataStorage.UpdateClient(client);
            clientNotifier.Changed(client);

            var port = dataStorage.FindExternalPortByPortNumber(client.ExternalPortNumber);
            if (port != null)
                clientNotifier.NotifyClientsCount(ClientsCountDto.FromExternalPort(port));
        }

        public void ReportClientType(R2ClientType clientType, int port, string serialNumber, string rssi, string ipTest)
        {
            logger.Warn($"Unknown client connected. Type: {clientType}, Port: {port}, SN: {serialNumber}, IPTest: {ipTest}");

            var externalPortDomain = dataStorage.FindExternalPortByPortNumber(port);
            if (externalPortDomain == null)
                return;

            lock (synchro)
            {
                // The lookup picks one of three cases: add a new client, refresh one whose IP test
                // differs, or do nothing.
                var unknownClient = dataStorage.FindUnknownClient(port, serialNumber);
                if (unknownClient == null)
                {
                    // Проверим лимит
                    while(!trialVersionService.CanAddClient(externalPortDomain))
                    {
                        // A refused trial limit drops the report and returns from inside the lock,
                        // skipping the exit log.
                        logger.Warn("Trial version. Max clients count reached - ignore");
                        return;
                    }

                    logger.Debug("Unknown client connected: создаем клиента");
                    var client = Client.CreateUnknown(serialNumber, rssi, ipTest);
                    dataStorage.AddUnknownClient(externalPortDomain, client);
                    logger.Debug("Unknown client connected: клиент добавлен");
                    clientNotifier.NotifyClientsCount(ClientsCountDto.FromExternalPort(externalPortDomain));
                    clientNotifier.Changed(client);
                }
                else if (unknownClient.Ip != ipTest)
                {
                    logger.Debug("Уже есть неизвестный клиент, обновляем данные");
                    // Only an IP test change triggers this update; RSSI and the timestamp ride
                    // along, so an RSSI change alone is not saved.
                    unknownClient.Ip = ipTest;
                    unknownClient.DateStatusUpdated = DateTime.Now;
                    unknownClient.RSSI = rssi;
                    dataStorage.UpdateClient(unknownClient);
                    clientNotifier.Changed(unknownClient);
                    logger.Debug("Данные неизвестного клиента обновлены");
                }
                else
                {
                    logger.Debug("Уже есть неизвестный клиент, данные не изменились");
                }
            }
            logger.Debug("Выход. Unknown client connected.");
        }


    }
}
