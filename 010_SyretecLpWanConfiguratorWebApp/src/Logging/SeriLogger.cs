using System;
using Microsoft.Extensions.Configuration;
using Serilog;

namespace Syretec.LpWan.Configurator.Logging
{
    /// <summary>The application's logger over Serilog, whose sinks and levels come from the "Serilog" settings.</summary>
    public class SeriLogger : ILogger
    {
        private readonly Serilog.Core.Logger _logger;

        public SeriLogger(IConfiguration configuration)
        {
            // Sinks and levels are read once, when the logger is built. Debug messages appear only
            // if those settings lower the minimum below Serilog's default of Information.
            _logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();
        }

        public void Debug(string message) => _logger.Debug(message);
        public void Info(string message) => _logger.Information(message);
        public void Warn(string message) => _logger.Warning(message);
        public void Error(string message) => _logger.Error(message);
        public void Error(Exception exception, string message) => _logger.Error(exception, message);
    }
}
