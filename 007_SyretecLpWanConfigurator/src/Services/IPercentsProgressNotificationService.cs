using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>Progress of one long job, in percent with a description.</summary>
    public interface IPercentsProgressNotificationService
    {
        Task ChangedAsync(PercentProgress progress);
    }
}
