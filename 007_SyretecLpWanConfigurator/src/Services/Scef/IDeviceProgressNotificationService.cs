using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.Services.Scef
{
    /// <summary>Progress of a job on one SCEF device.</summary>
    public interface IDeviceProgressNotificationService
    {
        Task ChangedAsync(DeviceProgress progress);
    }
}
