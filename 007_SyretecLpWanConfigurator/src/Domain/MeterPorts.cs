namespace Syretec.LpWan.Configurator.Domain
{
    /// <summary>
    /// The meter ports of the module; the number is the port name in the module's configuration.
    /// </summary>
    public enum MeterPorts : byte
    {
        Internal = 0,
        External = 1
    }
}
