namespace Syretec.LpWan.Configurator.Domain
{
    /// <summary>
    /// SIM modes; IPV4, value 0, is the default of an unset field.
    /// </summary>
    public enum SimModes
    {
        IPV4,
        MIXED,
        NIDD
    }
}
