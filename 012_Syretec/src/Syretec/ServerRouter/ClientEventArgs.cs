namespace Syretec.ServerRouter
{
    /// <summary>Where a client's traffic came from, or the kind of a router event.</summary>
    public enum ClientEventArgs
    {
        empty,
        info,
        SalaveDevice,
        Router
    }
}
