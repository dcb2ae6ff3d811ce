namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>
    /// States of one step in the progress list: Planned, Executing, then Completed or Failed.
    /// </summary>
    public enum ProgressOperationStatuses
    {
        Planned,
        Executing,
        Completed,
        Failed
    }
}
