// Usage: dotnet run --project stubs/GsmModem -- /path/of/the/device/end/of/a/pty/pair
// (make the pair with: socat pty,raw,echo=0,link=/dev/ttyUSB9 pty,raw,echo=0,link=/tmp/ttyGsm)
using System;
using System.Threading;

namespace GsmModem
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: GsmModem <device end of the pty pair>");
                return 2;
            }
            using (var modem = GsmModemStandIn.Open(args[0]))
            {
                Console.WriteLine("GsmModem: serving {0}", args[0]);
                int shown = 0;
                while (true)
                {
                    var messages = modem.Messages;
                    for (; shown < messages.Length; shown++)
                        Console.WriteLine("SMS to {0}: {1}", messages[shown].Number, messages[shown].Text);
                    Thread.Sleep(200);
                }
            }
        }
    }
}
