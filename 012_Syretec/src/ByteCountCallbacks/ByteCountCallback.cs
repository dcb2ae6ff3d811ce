/*
 * Callback signature reporting a byte count together with the IR2Protocol it concerns.
 */
namespace ByteCountCallbacks
{
    internal delegate void ByteCountCallback(R2Protocols.IR2Protocol r2Protocol, int bytesCount);
}
