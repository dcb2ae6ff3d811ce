/*
 * Declares a logging contract: a check for whether a trace level is enabled, plus message,
 * warning, error and exception methods with format arguments.
 */
using System;
using System.Diagnostics;

namespace Syretec.Types.Log
{
    public interface ILog
    {
        /// <summary>
        /// Called without an argument, it checks the Info level.
        /// </summary>
        bool IsTrace(TraceLevel traceLevel = TraceLevel.Info);
        void Log(string message, params object[] args);
        void LogWarning(string message, params object[] args);
        void LogError(string message, params object[] args);
        void LogException(Exception exception, string message, params object[] args);
    }
}
