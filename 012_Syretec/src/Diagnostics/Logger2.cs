using System;

namespace Diagnostics
{
    /// <summary>
    /// The router's debug trace: when enabled, each formatted line goes to every OutputWriter handler.
    /// </summary>
    internal static class Logger2
    {
        public static bool Enabled { get; set; }

        public static event Action<string> OutputWriter;

        public static void Log(string format, params object[] args)
        {
            OutputWriter?.Invoke(args == null || args.Length == 0 ? format : string.Format(format, args));
        }
    }
}
