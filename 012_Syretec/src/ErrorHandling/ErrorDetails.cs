namespace ErrorHandling
{
    /// <summary>What failed on a socket connection, carried by ProcessException.</summary>
    internal enum ErrorDetails
    {
        Error,
        NotConnected,
        NotReadable,
        NotWritable,
        CannotConnect,
        CannotDisconnect,
        CannotSend,
        ReceiveFail,
        Timeout
    }
}
