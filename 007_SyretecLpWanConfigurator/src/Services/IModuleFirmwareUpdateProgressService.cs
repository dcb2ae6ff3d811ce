namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>Progress of the module's firmware update.</summary>
    public interface IModuleFirmwareUpdateProgressService : IPercentsProgressNotificationService
    {
    }
}
