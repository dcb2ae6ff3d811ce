using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using DefinitionLibrary;

namespace TPLLibrary
{
    /// <summary>
    /// A meter on a serial port: runs command lists through ClassTasks.executeFlowCmmand over the
    /// port's CommPortCommunication (block answers are followed up there).
    /// </summary>
    public class DLMSPort
    {
        private readonly SerialPort _serialPort;
        private readonly int _meterAddress;

        public DLMSPort(SerialPort serialPort) : this(serialPort, 0)
        {
        }

        public DLMSPort(SerialPort serialPort, int meterAddress)
        {
            _serialPort = serialPort;
            _meterAddress = meterAddress;
        }

        public void Open()
        {
            if (!_serialPort.IsOpen) _serialPort.Open();
        }

        public void Close()
        {
            if (_serialPort.IsOpen) _serialPort.Close();
        }

        /// <summary>The answers to the commands, in order; error tells what stopped the exchange.</summary>
        public List<AnswerResult> ExecuteCommands(Command[] commands, ref DLMSError error)
        {
            if (!_serialPort.IsOpen)
            {
                error = new DLMSError(DLMSError.TypeError.PortClose, "The port is closed");
                return null;
            }
            try
            {
                var tasks = new ClassTasks(null, _serialPort, message => BasicClass.logger?.Trace(message), 0, _meterAddress, message => { });
                var answers = tasks.executeFlowCmmand(commands.ToList());
                var failed = answers.FirstOrDefault(a => a.ReadAnswer == null || a.ReadAnswer.Length == 0);
                if (failed != null)
                    error = new DLMSError(DLMSError.TypeError.ErrorConnectNoMeter, failed.DesribError ?? "The meter does not answer " + failed.WtriteCommand?.describCommand);
                return answers.Select(ReceivedData).ToList();
            }
            catch (Exception ex)
            {
                error = new DLMSError(DLMSError.TypeError.ErrorSendAndRead, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The data an answer brings: for a GET, SET or ACTION response (tags C4, C5, C7 after the
        /// LLC header E6 E7 00), what follows its tag, choice and invoke-id; otherwise the frame.
        /// </summary>
        private static AnswerResult ReceivedData(AnswerResult answer)
        {
            var frame = answer.ReadAnswer;
            for (int i = 0; frame != null && i + 6 < frame.Length - 3; i++)
            {
                if (frame[i] != 0xE6 || frame[i + 1] != 0xE7 || frame[i + 2] != 0x00) continue;
                if (frame[i + 3] != 0xC4 && frame[i + 3] != 0xC5 && frame[i + 3] != 0xC7) break;
                var result = AnswerResult.createAnswerResult(frame.Skip(i + 6).Take(frame.Length - 3 - i - 6).ToArray(), answer.WtriteCommand);
                result.DesribError = answer.DesribError;
                return result;
            }
            return answer;
        }
    }

    /// <summary>The client's challenge for the association: 16 random bytes as 32 hex characters.</summary>
    public static class RandomString
    {
        public static string Generate()
        {
            return string.Concat(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16).Select(b => b.ToString("X2")));
        }
    }

    /// <summary>Runs a function with a time limit.</summary>
    public sealed class TaskWithTimeout<T> : IDisposable
    {
        private readonly Func<T> _func;
        private readonly TimeSpan _timeout;
        private readonly Action _onTimeout;
        private readonly Action<string> _onError;

        public TaskWithTimeout(Func<T> func, TimeSpan timeout, Action onTimeout, Action<string> onError)
        {
            _func = func;
            _timeout = timeout;
            _onTimeout = onTimeout;
            _onError = onError;
        }

        /// <summary>The function's result; a TimeoutException past the time limit, the function's own exception when it fails.</summary>
        public T ExecuteTaskWithTimeout()
        {
            var task = System.Threading.Tasks.Task.Run(_func);
            try
            {
                if (!task.Wait(_timeout))
                {
                    _onTimeout?.Invoke();
                    throw new TimeoutException($"No result within {_timeout.TotalSeconds} s");
                }
                return task.Result;
            }
            catch (AggregateException ex)
            {
                _onError?.Invoke(ex.InnerException?.Message);
                throw ex.InnerException ?? ex;
            }
        }

        public void Dispose()
        {
        }
    }

    public static class RunWithTimeoutExtensions
    {
        public static TaskWithTimeout<T> RunWithTimeout<T>(this Func<T> func, TimeSpan timeout, Action onTimeout, Action<string> onError)
        {
            return new TaskWithTimeout<T>(func, timeout, onTimeout, onError);
        }
    }
}
