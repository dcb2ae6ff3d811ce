/*
 * Sends randomly chosen client status and external port type reports to the router event sink,
 * reading the client and port lists from the data storage. Two timers, one every 5 seconds and one
 * every 2 seconds, only run after StartMonitoring is called. Each handler stops its own timer,
 * does its work and restarts the timer in a finally block. This means ticks of one timer never
 * overlap, and an exception does not end that timer's schedule.
 */
using System;
using System.Linq;
using Syretec.PaD.Domain;
using Syretec.PaD.Repository;
using Microsoft.Extensions.Logging;
using System.Timers;
using Syretec.PaD.Services;
using Microsoft.Extensions.Options;
using RouterEvents;

namespace PortMonitoring
{
    using Syretec.ServerRouter;

    class PortMonitorService : IDisposable
    {
        private readonly IRouterEventSink    facade;
        readonly ILogger<PortMonitorService> logger;
        readonly IDataStorage                dataStorage;
        readonly Timer                       timerPking;
        readonly Timer                       timerPorts;

        public PortMonitorService(IRouterEventSink sf, ILogger<PortMonitorService> l, IDataStorage d)
        {
            facade      = sf        ?? throw new ArgumentNullException(nameof(sf));
            logger      = l         ?? throw new ArgumentNullException(nameof(l));
            dataStorage = d         ?? throw new ArgumentNullException(nameof(d));

            timerPking = new Timer(5000);
            timerPking.Elapsed += _timer_Elapsed;
            timerPorts = new Timer(2000);
            timerPorts.Elapsed += timer_blink_Elapsed;
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            timerPking.Stop();
            try
            {
                logger.LogDebug("TimerBackground tick");
                debug_sendstatechange();
            }
            finally { timerPking.Start(); }
        }

        private void debug_sendstatechange()
        {
            // Needed because Random.Next(0) returns 0, and indexing an empty list at 0 would
            // throw.
            if (dataStorage.Clients.Count() <= 0) return;
            // Next(n) yields 0 to n-1, a valid index; with three clients clientnum is 0, 1 or 2
            // and is reported one-based as device num 1 to 3.
            var clientnum = new Random().Next(dataStorage.Clients.Count);
            
            var client = dataStorage.Clients[clientnum];

            logger.LogInformation($"Client changed: sn={client.SerialNumber}; port={client.LocalPort}");

            // Next(2) gives 0 or 1, so only the first two numeric values of the status are ever
            // reported.
            var state  = (EClientStatus)new Random().Next(2);
            facade.ReportStatus(state, "", $"device num: {clientnum+1}", client.LocalPort);

            facade.ReportClientEvent(client.LocalPort, ClientEventArgs.info, 1);
            facade.ReportClientEvent(client.LocalPort, ClientEventArgs.empty, 1);
        }


        public void StartMonitoring()
        {
            timerPking.Start();
            timerPorts.Start();
        }

        public void StopMonitoring()
        {
            timerPking.Stop();
            timerPorts.Stop();
        }

        public void Dispose()
        {
            timerPking?.Dispose();
            timerPorts?.Dispose();
        }

        private void timer_blink_Elapsed(object sender, ElapsedEventArgs e)
        {
            timerPorts.Stop();
            try
            {
                logger.LogDebug("TimerPorts_Elapsed");
                // Guards the random index below, which would otherwise be 0 into an empty list.
                if (dataStorage.ExternalPorts.Count > 0)
                {
                    var portnum = new Random().Next(dataStorage.ExternalPorts.Count());

                    var port = dataStorage.ExternalPorts[portnum];

                    facade.ReportClientType(port.ClientType, port.PortNumber, $"external port num: {port.PortNumber}", "","");
                }
            }
            finally
            {
                timerPorts.Start();
            }

        }
    }
}
