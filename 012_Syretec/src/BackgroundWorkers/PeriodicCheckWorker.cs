/*
 * Runs as a hosted background loop that calls the injected task, then waits five seconds,
 * repeating until the host signals shutdown.
 */
using Syretec.PaD.Logging;
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;
using TaskRunners;

namespace BackgroundWorkers
{
    class PeriodicCheckWorker : BackgroundService
    {
        private readonly IBackgroundTask _backgroundTask;
        private readonly ILogger _logger;

        public PeriodicCheckWorker(IBackgroundTask backgroundTask, ILogger logger)
        {
            _backgroundTask = backgroundTask ?? throw new ArgumentNullException(nameof(backgroundTask));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.Info("Checking new version finished");
            while(!stoppingToken.IsCancellationRequested)
            {
                // Each pass waits for the task to complete before the delay starts, so runs never
                // overlap and the interval is measured from the end of one run.
                await _backgroundTask.ExecuteAsync(stoppingToken);

                // Passing the stopping token makes a shutdown during the wait cancel the delay
                // with an exception instead of waiting out the full five seconds.
                await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
            }
        }
    }
}
