/*
 * Logging contract with info, warn, debug and error levels; one Error overload also takes an
 * exception.
 */
using System;

namespace Syretec.PaD.Logging
{
    public interface ILogger
    {
        void Info(string message);
        void Error(string message);
        void Error(Exception exception, string message);
        void Warn(string message);
        void Debug(string message);
    }
}
