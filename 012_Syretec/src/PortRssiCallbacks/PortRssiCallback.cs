/*
 * Callback signature reporting an rssi string and client IP for an internal port number.
 */
namespace PortRssiCallbacks
{
    internal delegate void PortRssiCallback(int internalPort, string rssi, string clientIp);
}
