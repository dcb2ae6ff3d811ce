/*
 * Implements the channel over a System.IO.Ports serial port, mapping each abstract operation onto
 * the port and using the port name as channel info.
 */
using System.IO.Ports;
using Syretec.Types.Log;
// ReSharper disable UnusedMember.Global

namespace Syretec.Channels
{
    public class SerialChannel : Channel
    {
        private readonly SerialPort _serialPort;

        public SerialChannel(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rts, bool dtr, ILog log) 
            : base(log)
        {
            // With a read timeout of zero, SerialPort.Read throws TimeoutException instead of
            // waiting when no data is pending.
            _serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits)
                          {
                              RtsEnable = rts,
                              DtrEnable = dtr,
                              ReadTimeout = 0
                          };
        }

        public override void Open()
        {
            _serialPort.Open();
        }

        public override void Close()
        {
            _serialPort.Close();
        }

        public override bool IsOpen => _serialPort.IsOpen;

        public override void ReOpen()
        {
            // Closing first forces a fresh open even when the port already reports itself open.
            if (_serialPort.IsOpen)
                _serialPort.Close();
            _serialPort.Open();
        }

        public override void Write(byte[] data, int offset, int length)
        {
            _serialPort.Write(data, offset, length);
        }

        public override int Read(byte[] data, int offset, int length)
        {
            // Checking BytesToRead first returns 0 when nothing is pending, avoiding the
            // zero-timeout exception, so Channel.ReadCommand can poll without blocking.
            if (_serialPort.BytesToRead <= 0)
                return 0;
            return _serialPort.Read(data, offset, length);
        }

        public override void PurgeBuffers()
        {
            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();
        }

        public override string ChannelInfo => _serialPort.PortName;
    }
}
