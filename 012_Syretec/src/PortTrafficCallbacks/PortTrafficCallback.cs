/*
 * Callback signature reporting a byte count for an internal port number.
 */
namespace PortTrafficCallbacks
{
    internal delegate void PortTrafficCallback(int internalPort, int bytesCount);
}
