namespace Syretec.LpWan.Configurator.Domain
{
    /// <summary>
    /// Severity of a connection message, from lowest to highest.
    /// </summary>
    public enum ConnectionAlertType
    {
        Info,
        Warning,
        Error
    }
}
