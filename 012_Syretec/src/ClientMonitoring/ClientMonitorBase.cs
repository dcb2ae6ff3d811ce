namespace ClientMonitoring
{
    /// <summary>The service the start registers the client status tracker as; the router's event sink is that same instance.</summary>
    internal abstract class ClientMonitorBase
    {
    }
}
