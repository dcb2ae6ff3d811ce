namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>Progress of a job made of several operations (configuration apply, factory reset).</summary>
    public interface IMultiOperationsProgressNotificationService : IProgressNotificationService
    {
    }
}
