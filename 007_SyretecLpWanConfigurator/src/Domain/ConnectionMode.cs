namespace Syretec.LpWan.Configurator.Domain
{
    /// <summary>
    /// Kinds of link for a connection; the values count from 0 in this order.
    /// </summary>
    public enum ConnectionMode
    {
        RS485,
        OptoPort,
        NIDD,
        SingleDevice
    }
}
