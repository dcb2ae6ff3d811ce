/*
 * Holds receive state for one meter: the write password, remote endpoint and write command
 * parameters, the packages received so far, and a stopwatch for timing the reception.
 */
using Syretec.Mercury.LpWan.Protocol;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

namespace Syretec.Mercury.LpWan.Client
{
    public class ReceiveMeterParams
    {
        public string WritePassword = string.Empty;

        public IPEndPoint RemoteEndPoint;

        public CmndParams WriteCmndParams;

        public List<PackageParams> ReceivePackages = new List<PackageParams>();

        public Stopwatch ReceiveTimer = new Stopwatch();
    }
}
