using System;
using System.Diagnostics;
using Syretec.LpWan.Configurator.Logging;
using Syretec.Types.Log;

namespace Syretec.LpWan.Configurator.Adapters
{
    /// <summary>The libraries' ILog written through the application's logger.</summary>
    public class LoggerAdapter : ILog
    {
        private readonly ILogger _logger;

        public LoggerAdapter(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Every level but Off counts as traced; filtering is left to the logger.
        /// </summary>
        public bool IsTrace(TraceLevel traceLevel) => traceLevel != TraceLevel.Off;

        /// <summary>
        /// Plain messages are written at Debug level.
        /// </summary>
        public void Log(string message, params object[] args) => _logger.Debug(Format(message, args));

        public void LogWarning(string message, params object[] args) => _logger.Warn(Format(message, args));

        public void LogError(string message, params object[] args) => _logger.Error(Format(message, args));

        public void LogException(Exception exception, string message, params object[] args) => _logger.Error(exception, Format(message, args));

        /// <summary>
        /// Formats only when arguments are given, so a message with literal braces and no arguments
        /// is written unchanged; with arguments, unbalanced braces throw FormatException.
        /// </summary>
        private static string Format(string message, object[] args) => args == null || args.Length == 0 ? message : string.Format(message, args);
    }
}
