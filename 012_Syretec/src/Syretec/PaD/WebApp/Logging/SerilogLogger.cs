/*
 * Adapts the application's ILogger to Serilog. One Serilog logger is built from configuration when
 * this is constructed. Each method forwards to the matching Serilog level, with Info going to
 * Information and Warn to Warning.
 */
namespace SerilogLogging
{
    using Syretec.PaD.Logging;
    using Microsoft.Extensions.Configuration;
    using Serilog;
    using Serilog.Core;
    using System;
    internal class SerilogLogger : Syretec.PaD.Logging.ILogger
    {
        private readonly Logger _logger;
        public SerilogLogger(IConfiguration configuration)
        {
            // ReadFrom.Configuration takes sinks and minimum levels from the supplied
            // configuration, so output depends entirely on those settings.
            _logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();
        }

        /// <summary>
        /// Exposes the underlying Serilog logger for callers that need features beyond the ILogger
        /// methods.
        /// </summary>
        public Serilog.Core.Logger GetLogger()
        {
            return _logger;
        }

        public void Debug(string message)
        {
            GetLogger().Debug(message);
        }

        public void Error(string message)
        {
            GetLogger().Error(message);
        }

        public void Error(Exception exception, string message)
        {
            GetLogger().Error(exception, message);
        }

        public void Info(string message)
        {
            GetLogger().Information(message);
        }

        public void Warn(string message)
        {
            GetLogger().Warning(message);
        }
    }
}
