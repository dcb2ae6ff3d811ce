/*
 * Contract for asynchronous work that is stopped through a CancellationToken.
 */
using System.Threading;
using System.Threading.Tasks;

namespace TaskRunners
{
    internal interface IBackgroundTask
    {
        Task ExecuteAsync(CancellationToken stoppingToken);
    }
}
