namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>
    /// Outcome of one device call: a success flag plus message text.
    /// </summary>
    public interface IDeviceOperationResult
    {
        bool IsOk { get; }
        string Message { get; }
    }
}
