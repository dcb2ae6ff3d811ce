using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Syretec.Types.Log
{
	/// <summary>
    /// Методы журнала трассировки
	/// </summary>
	public static class TraceUtils
	{
		/// <summary>
		/// проверяет, необходимо ли трассировать с переданным уровнем
		/// </summary>
		/// <param name="traceLevel">проверяемый уровень трассировки</param>
		/// <returns>
		/// <para>true, если трассировка установлена соответствующим образом</para>
		/// <para>false - в противном случае</para>
		/// </returns>
		public static bool IsTrace(TraceLevel traceLevel)
		{
            // With no listeners registered, every level reports false.
            if (Trace.Listeners.Count == 0)
			{
				return false;
			}

			// Levels are ordered Off < Error < Warning < Info < Verbose, so a request passes when
			// it is at or below the configured level. The default is Warning.
			return Interlocked.Read(ref _traceLevel) >= (int) traceLevel;
		}
		/// <summary>
		/// Задает необходимый уровень трассировки
		/// </summary>
		/// <param name="traceLevel">The trace level.</param>
		/// <remarks>
		/// использование:\n
		///		SetTraceLevel(TraceLevel.Warning);\n
		///		SetTraceLevel(TraceLevel.Error);
		/// </remarks>
		public static void SetTraceLevel(TraceLevel traceLevel)
		{
            // The level is stored as a long so that Interlocked can read and write it atomically.
            Interlocked.Exchange(ref _traceLevel, (int) traceLevel);
            // The warning writers do not check the level, so this confirmation is written at any
            // level.
            WriteWarning("TraceUtils.SetTraceLevel - OK, TraceLevel={0}", Utils.EnumToStr(traceLevel));
		}
		/// <summary>
		/// выводит в консоль
		/// </summary>
		/// <remarks>
		/// использование:\n
		/// TraceUtils.AddConsoleListener();
		/// </remarks>
        [Conditional("DEBUG")]
		public static void AddConsoleListener()
		{
			// The Conditional attribute removes calls from callers compiled without DEBUG.
			Trace.Listeners.Add(new ConsoleTraceListener());
		}
		/// <summary>
		/// добавляет вывод в файл
		/// </summary>
		/// <param name="fileName">наименование файла</param>
		/// <param name="maxFileSize">Максимальный размер файла, Кб. Если нет ограничения - 0.</param>
		/// <remarks>
		/// использование:\n
		///		TraceUtils.AddFileListener("MyFile.log");
		/// </remarks>
        [Conditional("TRACE")]
		public static void AddFileListener(string fileName, int maxFileSize)
		{
			Trace.Listeners.Add(new FileTraceListener(fileName, maxFileSize));
		}
        /// <summary>
        /// Добавляет вывод ошибок в файл
        /// </summary>
        /// <param name="fileName">наименование файла</param>
        /// <param name="maxFileSize">Максимальный размер файла, Кб. Если нет ограничения - 0.</param>
        [Conditional("TRACE")]
        public static void AddErrorListener(string fileName, int maxFileSize )
        {
            // The previous error file is disposed, which flushes its buffer before it is replaced.
            _errorFile?.Dispose();
            _errorFile = new FileTraceListener(fileName, maxFileSize);
        }
        /// <summary>
        /// Выводит строку в лог
        /// </summary>
        public static void WriteLine(string message)
        {
            if (Trace.Listeners.Count == 0)
            {
                return;
            }

            // Each line carries a millisecond timestamp and the managed thread id.
            message =  $"{DateTime.Now:dd.MM.yy HH:mm:ss.fff} [{Thread.CurrentThread.ManagedThreadId}] {message}";
            Trace.WriteLine(message);
        }
        /// <summary>
        /// выводит строку
        /// </summary>
		/// <param name="message">выводимое сообщение</param>
		/// <param name="args">параметры форматирования</param>
		/// <remarks>
		/// использование:\n
		/// TraceUtils.WriteLine("{0} --->\t {1}", "writelnarg1", "writelnarg2");
		/// </remarks>
        public static void WriteLine(string message, params object[] args)
        {
            // string.Format throws when the placeholders do not match args.
            WriteLine(string.Format(message, args));
        }
        /// <summary>
        /// выводит предупреждение
        /// </summary>
		/// <param name="message">выводимое сообщение</param>
		/// <remarks>
		/// использование:\n
		/// TraceUtils.WriteWarning("Warning");
		/// </remarks>
        public static void WriteWarning(string message )
        {
            message = $"WARNING: {message}";
            WriteLine(message);
            // Forces the buffered file listeners to write now instead of waiting for their timer.
            Trace.Flush();

            // The error file still receives the message when there are no Trace listeners, because
            // the early return in WriteLine does not stop this method.
            if( _errorFile != null )
            {
                // Сохраняем в файл
                _errorFile.WriteLine( MessageInfo( message ) );
                _errorFile.Flush();
            }
        }
        /// <summary>
        /// выводит предупреждение
        /// </summary>
		/// <param name="message">выводимое сообщение</param>
		/// <param name="args">параметры форматирования</param>
		/// <remarks>
		/// использование:\n
		/// TraceUtils.WriteWarning("Warning{0} --->\t {1}", "warnarg1", "warnarg2");
		/// </remarks>
        public static void WriteWarning(string message, params object[] args)
        {
            WriteWarning(string.Format(message, args));
        }
        /// <summary>
        /// выводит ошибку
        /// </summary>
		/// <param name="message">выводимое сообщение</param>
		/// <remarks>
		/// использование:\n
		/// TraceUtils.WriteError("Error");
		/// </remarks>
        public static void WriteError(string message)
        {
            message = $"ERROR: {message}";
            WriteLine(message);
            Trace.Flush();

            if (_errorFile != null)
            {
                // Сохраняем в файл
                _errorFile.WriteLine(MessageInfo(message));
                _errorFile.Flush();
            }
        }
        /// <summary>
        /// выводит ошибку
        /// </summary>
		/// <param name="message">выводимое сообщение</param>
		/// <param name="args">параметры форматирования</param>
		/// <remarks>
		/// использование:\n
		/// TraceUtils.WriteError("Error{0} --->\t {1}","errorarg1","errorarg2");
		/// </remarks>
        public static void WriteError(string message, params object[] args)
        {
            WriteError(string.Format(message, args));
        }
        /// <summary>
        /// выводит исключение
        /// </summary>
        /// <param name="exception">выводимое исключение</param>
        /// <param name="message">выводимое сообщение перед информацией об исключении</param>
        /// <remarks>
        /// использование:\n
        /// TraceUtils.WriteException(new ArgumentException("some text"),"Execution operation was selected");
        /// </remarks>
        public static void WriteException(Exception exception, string message)
        {
            // The exception is rendered with ToString, so the stack trace is included.
            message = $"EXCEPTION: {message}, {exception}";
            WriteLine(message);
            Trace.Flush();

            if (_errorFile != null)
            {
                // Сохраняем в файл
                _errorFile.WriteLine(MessageInfo(message));
                _errorFile.Flush();
            }
        }
		/// <summary>
		/// выводит исключение
		/// </summary>
		/// <param name="exception">выводимое исключение</param>
		/// <param name="message">выводимое сообщение перед информацией об исключении</param>
		/// <param name="args">параметры форматирования</param>
		/// <remarks>
		/// использование:\n
		/// TraceUtils.WriteException(new ArgumentException("some text"),"Execution operation{0} was selected", "exarg1");
		/// </remarks>
        public static void WriteException(Exception exception, string message, params object[] args)
        {
            WriteException(exception,  string.Format(message, args));
        }
        /// <summary>
        /// сброс буфера
        /// </summary>
		/// <remarks>
		/// использование:\n
		/// TraceUtils.Flush();
		/// </remarks>
		public static void Flush()
		{
            Trace.Flush();
		}
		/// <summary>
		/// Возвращает количество миллисекунд с последнего вызова
		/// </summary>
		private static long GetDuration()
		{
			// Each call returns the time since the previous call and restarts the count. The lock
			// keeps the read and the restart together.
			lock (Duration)
			{
				long retval = Duration.ElapsedMilliseconds;
				Duration.Restart();
				return retval;
			}
		}
        /// <summary>
        /// Формирует строку для записи в файл с ошибками
        /// </summary>
        private static string MessageInfo(string message)
        {
            // The error file line has a timestamp but no thread id.
            return $"{DateTime.Now:dd.MM.yy HH:mm:ss.fff} {message}";
        }

		private static readonly Stopwatch Duration = new Stopwatch();
        private static long _traceLevel = (int)TraceLevel.Warning;
        private static FileTraceListener _errorFile;
	}
}
