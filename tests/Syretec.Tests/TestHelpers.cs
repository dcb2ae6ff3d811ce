using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Syretec.Types.Log;

namespace Syretec.Tests
{
    /// <summary>A pseudo-terminal pair made by socat: App is the port the program opens, Device the stand-in's end.</summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly Process _socat;
        /// <summary>
        /// Each pair gets its own temp directory, so tests running in parallel never share link
        /// names.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));

        public PtyPair()
        {
            Directory.CreateDirectory(_dir);
            App = Path.Combine(_dir, "app");
            Device = Path.Combine(_dir, "device");
            // raw,echo=0 passes bytes unchanged and echoes nothing back to the sender.
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={App} pty,raw,echo=0,link={Device}") { UseShellExecute = false });
            // socat creates the links after it starts, so this waits up to 100 × 50 ms = 5 s for
            // both.
            for (int i = 0; i < 100 && !(File.Exists(App) && File.Exists(Device)); i++) Thread.Sleep(50);
            if (!File.Exists(App)) throw new InvalidOperationException("socat made no pty pair");
        }

        public string App { get; }
        public string Device { get; }

        public void Dispose()
        {
            // Kill throws InvalidOperationException once the process has exited. It is ignored so
            // Dispose still removes the directory.
            try { _socat.Kill(); _socat.WaitForExit(2000); } catch (InvalidOperationException) { }
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }

    internal static class TestSettings
    {
        /// <summary>The libraries read their appSettings from the test assembly's config, not the test host's.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTheTestsConfig() =>
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(AppContext.BaseDirectory, "Syretec.Tests.dll.config"));
    }

    /// <summary>
    /// Discards every message. IsTrace returns true, so callers that check it still take their
    /// logging branches.
    /// </summary>
    public class TestLog : ILog, Syretec.LpWan.Configurator.Logging.ILogger, DefinitionLibrary.ILogger
    {
        public bool IsTrace(TraceLevel traceLevel) => true;
        public void Log(string message, params object[] args) { }
        public void LogWarning(string message, params object[] args) { }
        public void LogError(string message, params object[] args) { }
        public void LogException(Exception exception, string message, params object[] args) { }
        public void Debug(string message) { }
        public void Info(string message) { }
        public void Warn(string message) { }
        public void Error(string message) { }
        public void Error(Exception exception, string message) { }
        public void Trace(string message) { }
    }
}
