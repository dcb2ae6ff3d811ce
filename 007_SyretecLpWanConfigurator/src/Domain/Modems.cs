namespace Syretec.LpWan.Configurator.Domain
{
    /// <summary>
    /// Modem models; Unknown, value 0, is the default of an unset field.
    /// </summary>
    public enum Modems
    {
        Unknown,
        BC66,
        M66DS,
        M66FA,
        M66FB,
        BG95M3LAR02A03
    }
}
