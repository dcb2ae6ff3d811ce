/*
 * Holds a raw received byte payload together with the network endpoint it came from.
 */
using System.Net;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.Mercury.LpWan.Client
{
    public struct ReceiveData
    {
        public IPEndPoint RemoteEndPoint;
        public byte[] Data;
    }
}
