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

        /// <summary>
        /// Some callers pass a line that is not a composite format (a named hole, or text with
        /// braces); it is then written as it is, followed by its arguments.
        /// </summary>
        public static void Log(string format, params object[] args)
        {
            string line;
            try
            {
                line = args == null || args.Length == 0 ? format : string.Format(format, args);
            }
            catch (FormatException)
            {
                line = format + " " + string.Join(", ", args);
            }
            OutputWriter?.Invoke(line);
        }
    }
}
