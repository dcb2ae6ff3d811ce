using System;

namespace Syretec.LpWan.Configurator.Logging
{
    /// <summary>
    /// Five calls; Error has an overload that also takes the exception.
    /// </summary>
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(Exception exception, string message);
    }
}
