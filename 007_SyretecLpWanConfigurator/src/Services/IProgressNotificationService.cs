/*
 * Defines an asynchronous callback that receives the current collection of progress operations
 * whenever they change.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.Services
{
    public interface IProgressNotificationService
    {
        Task ChangedAsync(IEnumerable<ProgressOperation> progress);
    }
}
