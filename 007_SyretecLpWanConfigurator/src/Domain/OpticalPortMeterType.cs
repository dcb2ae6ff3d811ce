namespace Syretec.LpWan.Configurator.Domain
{
    /// <summary>
    /// Meter type on the optical port; MercuryIq, value 0, is the default.
    /// </summary>
    public enum OpticalPortMeterType
    {
        MercuryIq,
        Spodes
    }
}
