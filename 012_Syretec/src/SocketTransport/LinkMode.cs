namespace SocketTransport
{
    /// <summary>What a socket poll checks: the link only, or also that it can be read or written.</summary>
    internal enum LinkMode
    {
        Status,
        Read,
        Write
    }
}
