// Stand-in for the LPWAN communication module (and the meters behind it) on a serial port.
// Usage: dotnet run --project stubs/LpWanDevice -- /path/of/the/device/end/of/a/pty/pair
// (make the pair with: socat pty,raw,echo=0,link=/tmp/ttyApp pty,raw,echo=0,link=/tmp/ttyDevice)
using System;
using System.Threading;

namespace LpWanDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: LpWanDevice <device end of the pty pair>");
                return 2;
            }
            using (var module = LpWanModuleStandIn.Open(args[0]))
            {
                Console.WriteLine("LpWanDevice: serving {0}", args[0]);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.WaitOne();
            }
            return 0;
        }
    }
}
