/*
 * Frames commands on top of a byte transport that subclasses supply through the abstract Open,
 * Read, Write and related members. WriteCommand and ReadCommand reopen a closed channel first.
 * ReadCommand then polls Read every 10 ms until the OnCommandReceive handler reports a complete
 * command or the timeout passes. Bytes received but not yet returned stay in _receiveData, with
 * _receiveSize counting them, so they carry over between ReadCommand calls until PurgeCommand
 * drops them.
 */
using System;
using System.Diagnostics;
using Syretec.Types;
using Syretec.Types.Log;
// ReSharper disable UnusedMember.Global

namespace Syretec.Channels
{
    public abstract class Channel : IChannel
    {
        private readonly ILog _log;

        public abstract void Open();

        public abstract void Close();

        public abstract bool IsOpen { get; }

        public abstract void ReOpen();

        public abstract void Write(byte[] data, int offset, int length);

        public abstract int Read(byte[] data, int offset, int length);

        public abstract void PurgeBuffers();

        public abstract string ChannelInfo { get; }

        protected Channel(ILog log)
        {
            _log = log;
            OnCommandReceive = null;
            _receiveSize = 0;
        }

        public CommandReceiveHandler OnCommandReceive { get; set; }

        public int ReceiveSize => _receiveSize;

        public void WriteCommand(byte[] data, int offset, int length)
        {
            if (_log != null && _log.IsTrace(TraceLevel.Verbose))
                _log.Log("Channel.WriteCommand, Channel={0}, Data={1}", ChannelInfo, Utils.DataToStr(data, offset, length, true));

            if (!IsOpen)
                ReOpen();

            Write(data, offset, length);

            if (_log != null && _log.IsTrace(TraceLevel.Verbose))
                _log.Log("Channel.WriteCommand - OK");
        }

        private const int SizeBuffer = 1024;
        private readonly byte[] _readData = new byte[SizeBuffer];
        /// <summary>
        /// Passed by ref to ValueUtils.ArrayToData, so this field cannot be readonly.
        /// </summary>
        private byte[] _receiveData = new byte[SizeBuffer];
        private int _receiveSize;
        private readonly Stopwatch _readTimer = new Stopwatch();
        public byte[] ReadCommand(int timeout)
        {
            if (!IsOpen)
                ReOpen();

            int length = 0;
            // The handler runs before any read, so a command left over from the previous call is
            // returned without waiting.
            if (OnCommandReceive != null)
                length = OnCommandReceive(_receiveData, ref _receiveSize);

            _readTimer.Restart();
            // A zero length means no complete command yet; with no handler set, the first nonzero
            // Read count ends the loop. The timeout is checked only after a read attempt, so a
            // timeout of zero still polls once.
            while (length == 0)
            {
                length = Read(_readData, 0, _readData.Length);
                if (length > 0)
                {
                    if (_log != null && _log.IsTrace(TraceLevel.Verbose))
                        _log.Log("Channel.ReadCommand, Channel={0}, Data={1}", 
                            ChannelInfo, Utils.DataToStr(_readData, 0, length, true));

                    ValueUtils.ArrayToData(_readData, 0, ref _receiveData, ref _receiveSize, length);

                    if (OnCommandReceive != null)
                        length = OnCommandReceive(_receiveData, ref _receiveSize);
                }
                if (_readTimer.ElapsedMilliseconds >= timeout)
                    break;
                System.Threading.Thread.Sleep(10);
            }
            var result = ValueUtils.GetData(_receiveData, 0, length);
            if (length > 0)
            {
                // Removes the returned command from the front of the buffer: with 10 bytes held
                // and a handler result of 4, bytes 4 to 9 move down to 0 to 5 and the size becomes
                // 6.
                if (_receiveSize > length)
                    Buffer.BlockCopy(_receiveData, length, _receiveData, 0, _receiveSize - length);
                _receiveSize -= length;
                if (_receiveSize < 0)
                    _receiveSize = 0;
            }

            if (Utils.Length(result) > 0 && _log != null && _log.IsTrace(TraceLevel.Verbose))
                _log.Log("Channel.ReadCommand - OK, Channel={0}, Data={1}", ChannelInfo, Utils.DataToStr(result, true));

            return result;
        }

        public void PurgeCommand()
        {
            if (IsOpen)
                PurgeBuffers();
            // Clears buffered command bytes even when the channel is closed and the driver buffers
            // are not purged.
            _receiveSize = 0;
        }

        protected ILog Log => _log;
    }

}
