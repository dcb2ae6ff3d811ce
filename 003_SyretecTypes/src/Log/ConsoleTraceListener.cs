#define TRACE

using System.Diagnostics;
using System.IO;

namespace Syretec.Types.Log
{
    /// <summary>
    /// Вывод сообщения лога в консоль
    /// </summary>
    public class ConsoleTraceListener : TraceListener
    {
        /// <summary>
        /// Создание экземпляра
        /// </summary>
        public ConsoleTraceListener() 
            : base( "TextWriter" )
        {}
        /// <summary>
        /// Закрытие лога
        /// </summary>
        public override void Close()
        {}
        /// <summary>
        /// Закрытие лога
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Locks on the instance, the same object Write and WriteLine lock, so disposal cannot
            // interleave with console output.
            lock( this )
            {
                if( disposing )
                {
                    Close();
                }

                base.Dispose( disposing );
            }
        }
        /// <summary>
        /// Сброс буфера
        /// </summary>
        public override void Flush()
        {}
        /// <summary>
        /// Запись сообщения
        /// </summary>
        public override void Write( string message )
        {
            lock( this )
            {
                if( NeedIndent )
                {
                    WriteIndent();
                }

                System.Console.Write( message );
            }
        }
        /// <summary>
        /// Запись сообщения
        /// </summary>
        public override void WriteLine( string message )
        {
            lock( this )
            {
                if( NeedIndent )
                {
                    WriteIndent();
                }

                System.Console.WriteLine( message );
                // The next Write or WriteLine starts a new line, so it writes the indent first.
                NeedIndent = true;
            }
        }
    }

    /// <summary>
    /// Вывод сообщения лога в файл
    /// </summary>
    public class FileTraceListener : TraceListener
    {
        private readonly int _maxFileSize;
        private readonly string _fileName;
        private FileStream _file;
        private int _dataLength;
        private int _dataWriteLength;
        private const int FlushTimeout = 5000; // интервал автоматической записи буфера в файл
        private readonly System.Threading.Timer _flushTimer; // таймер автоматической записи буфера в файл
        private bool _flushTimerEnabled;
        /// <summary>
        /// Создание экземпляра
        /// </summary>
        public FileTraceListener( string fileName )
            : this( fileName, 500 )
        { }
        /// <summary>
        /// Both buffers start small and grow on demand in CheckBufferSize. _data collects incoming
        /// text, and _dataWrite holds the snapshot that is written to the file.
        /// </summary>
        private byte[] _data = new byte[100];
        private byte[] _dataWrite = new byte[100];
        private readonly object _dataLock = new object();

        /// <summary>
        /// Создание экземпляра
        /// </summary>
        public FileTraceListener( string fileName, int maxFileSize )
            : base( "TextWriter" )
        {
            _fileName = string.Empty;
            // The size is given in kilobytes. The default of 500 gives a limit of 512000 bytes.
            // Zero turns rolling off in CheckFileSize.
            _maxFileSize = maxFileSize * 1024;
            // The timer runs from construction and fires every 5000 ms, even before anything has
            // been written.
            _flushTimer = new System.Threading.Timer( OnTimerFlush, null, FlushTimeout, FlushTimeout );

            // A bare file name with no directory part is placed next to the entry assembly.
            if( string.IsNullOrEmpty( Path.GetDirectoryName( fileName ) ) )
            {
                // Определяем директорию по умолчанию
                _fileName = Path.GetDirectoryName( System.Reflection.Assembly.GetEntryAssembly().Location ) ?? string.Empty;
            }

            _fileName = Path.Combine( _fileName, fileName );

            // Проверка существования директории
            string directory = Path.GetDirectoryName( _fileName );

            if( !string.IsNullOrEmpty( directory ) && !Directory.Exists( directory ) )
            {
                // Создаем, если не существует
                Directory.CreateDirectory( directory );
            }
        }
        /// <summary>
        /// Деструктор
        /// </summary>
        ~FileTraceListener()
        {
            Dispose( false );
        }
        /// <summary>
        /// Закрытие лога
        /// </summary>
        public override void Close()
        {
            lock( this )
            {
                _file?.Dispose();
                _file = null;
            }
        }
        /// <summary>
        /// Закрытие лога
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            lock( this )
            {
                // Pending bytes are written before the file is closed, so buffered messages are
                // not lost on dispose.
                Flush();
                Close();

                // The managed timer is released only on an explicit Dispose, never from the
                // finalizer.
                if( disposing )
                {
                    _flushTimer.Dispose();
                }

                base.Dispose( disposing );
            }
        }
        /// <summary>
        /// Сброс буфера
        /// </summary>
        public override void Flush()
        {
            lock( this )
            {
                // Under the buffer lock, this moves the pending bytes into _dataWrite and resets
                // _data. Writers only take the buffer lock, so they can keep appending while the
                // file I/O below runs.
                FlushData();

                if( _dataWriteLength == 0 )
                {
                    return;
                }

                // Any I/O failure closes the file, and the snapshot in _dataWrite is dropped. The
                // next flush reopens the file through InitFile.
                try
                {
                    InitFile();
                    _file.Write( _dataWrite, 0, _dataWriteLength );
                    _file.Flush();

                    // Проверка размера файла
                    CheckFileSize();
                }
                catch
                {
                    // Лучше закрыть файл, чем привести приложение к исключению
                    Close();
                }
            }
        }
        /// <summary>
        /// Запись сообщения
        /// </summary>
        public override void Write( string message )
        {
            // Takes the buffer lock rather than the instance, so callers never wait for a file write
            // in progress.
            lock( _dataLock )
            {
                if( string.IsNullOrEmpty( message ) )
                {
                    return;
                }

                int length = System.Text.Encoding.UTF8.GetByteCount(message);
                // Reserves one spare byte beyond the encoded length. For example, with 60 bytes
                // pending and a 50-byte message, the buffer must hold 111.
                CheckBufferSize(ref _data, _dataLength + length + 1);
                System.Text.Encoding.UTF8.GetBytes(message, 0, message.Length, _data, _dataLength);
                _dataLength += length;

                // Запуск таймера
                StartFlushTimer();
            }
        }
        /// <summary>
        /// Запись сообщения
        /// </summary>
        public override void WriteLine( string message )
        {
            // Always appends CRLF, whatever the platform.
            Write( message + "\r\n" );
        }
        /// <summary>
        /// Имя файла
        /// </summary>
        public string FileName => _fileName;

        /// <summary>
        /// Запуск таймера на запись буфера в файл
        /// </summary>
        private void StartFlushTimer()
        {
            lock( _dataLock )
            {
                if( _flushTimerEnabled )
                {
                    return;
                }

                // Restarts the full 5000 ms interval from the first write after a flush.
                _flushTimer.Change( FlushTimeout, FlushTimeout );
                _flushTimerEnabled = true;
            }
        }
        /// <summary>
        /// Обработчик таймера
        /// </summary>
        private void OnTimerFlush( object state )
        {
            lock( _dataLock )
            {
                // The flag is cleared before flushing, so a write arriving during the flush
                // re-arms the timer.
                _flushTimerEnabled = false;
            }

            Flush();
        }
        /// <summary>
        /// Подготовка данных к записи
        /// </summary>
        private void FlushData()
        {
            lock( _dataLock )
            {
                ArrayToData(_data, 0, ref _dataWrite, 0, _dataLength);
                _dataWriteLength = _dataLength;
                _dataLength = 0;
            }
        }
        /// <summary>
        /// Инициализация файла
        /// </summary>
        private void InitFile()
        {
            if( _file == null )
            {
                // FileShare.Read lets other processes read the log while it is open for writing.
                _file = new FileStream( _fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read );
            }

            // Every flush appends to the end, including to a file that existed before the process
            // started.
            _file.Seek( 0, SeekOrigin.End );
        }
        /// <summary>
        /// Проверка размера файла
        /// </summary>
        private void CheckFileSize()
        {
            // When the file reaches the limit, it is renamed to the backup name, replacing any
            // earlier backup, so only one previous copy is kept. The next flush creates a fresh
            // file.
            if( _maxFileSize == 0 || _file == null || _file.Length < _maxFileSize )
            {
                return;
            }

            // The stream must be closed before the file can be moved.
            Close();

            // Имя файла с предыдущим лог
            string oldFileName = GetOldFileName( _fileName );

            // Удаляем существующий файл
            if( File.Exists( oldFileName ) )
            {
                File.Delete( oldFileName );
            }

            // Переименовываем текущий файл
            File.Move( _fileName, oldFileName );
        }
        /// <summary>
        /// Формирует имя файла с предыдущим логом
        /// </summary>
        private string GetOldFileName( string fileName )
        {
            // For "app.log", this gives "app_old.log" in the same directory.
            return Path.Combine( Path.GetDirectoryName( fileName ) ?? string.Empty,
                              Path.GetFileNameWithoutExtension( fileName ) + "_old" + Path.GetExtension( fileName ) );
        }
        /// <summary>
        /// Проверяет размер буфера, если нужно увеличиваем
        /// </summary>
        private void CheckBufferSize( ref byte[] data, int length )
        {
            if( data == null )
            {
                data = new byte[length];
            }

            if( length <= data.Length )
            {
                return;
            }

            // Doubles the required size rather than the current one. For example, needing 150
            // bytes with 100 allocated gives 300.
            length *= 2;
            byte[] buffer = new byte[length];
            ArrayToData( data, 0, ref buffer, 0, data.Length );
            data = buffer;
        }
        /// <summary>
        /// Копирование данных из массива в буфер
        /// </summary>
        private void ArrayToData( byte[] value, int valueOffset, ref byte[] data, int dataOffset, int count )
        {
            // The destination is grown before the copy, even when nothing is copied.
            CheckBufferSize( ref data, dataOffset + count );

            if( value == null || value.Length == 0 ||
                 count == 0 )
            {
                return;
            }

            // If the source holds fewer than count bytes, nothing is copied. The destination then
            // keeps its old contents.
            if (valueOffset + count <= value.Length)
            {
                System.Buffer.BlockCopy(value, valueOffset, data, dataOffset, count);
            }
        }
    }

}
