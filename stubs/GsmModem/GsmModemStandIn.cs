// Stand-in for the GSM modem on PaD's SMS port: answers the AT commands SmsService sends (AT+CMGF
// text mode, AT+CMGS with the text ended by Ctrl+Z) on the device end of a pty pair, and records
// each message. It sends nothing anywhere.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace GsmModem
{
    public sealed class GsmModemStandIn : IDisposable
    {
        private readonly FileStream _port;
        private readonly Thread _reader;
        private readonly List<(string Number, string Text)> _messages = new List<(string, string)>();
        private readonly StringBuilder _line = new StringBuilder();
        private string _number;
        private volatile bool _stopped;

        private GsmModemStandIn(FileStream port)
        {
            _port = port;
            _reader = new Thread(Read) { IsBackground = true };
            _reader.Start();
        }

        public static GsmModemStandIn Open(string path)
        {
            return new GsmModemStandIn(new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1));
        }

        /// <summary>The messages sent so far: number and text.</summary>
        public (string Number, string Text)[] Messages
        {
            get { lock (_messages) return _messages.ToArray(); }
        }

        private void Read()
        {
            var buffer = new byte[256];
            while (!_stopped)
            {
                int count;
                try
                {
                    count = _port.Read(buffer, 0, buffer.Length);
                }
                catch (IOException)
                {
                    return;
                }
                if (count == 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                foreach (char c in Encoding.ASCII.GetString(buffer, 0, count))
                    Take(c);
            }
        }

        private void Take(char c)
        {
            if (_number != null)
            {
                // Text mode after AT+CMGS: Ctrl+Z sends the message, ESC cancels it.
                if (c == '\x1a')
                {
                    int reference;
                    lock (_messages)
                    {
                        _messages.Add((_number, _line.ToString()));
                        reference = _messages.Count;
                    }
                    Answer("\r\n+CMGS: " + reference + "\r\n\r\nOK\r\n");
                }
                else if (c == '\x1b')
                    Answer("\r\nOK\r\n");
                else
                {
                    _line.Append(c);
                    return;
                }
                _number = null;
                _line.Clear();
                return;
            }
            if (c != '\r')
            {
                _line.Append(c);
                return;
            }
            string command = _line.ToString().Trim();
            _line.Clear();
            if (command.Length == 0)
                return;
            // Only AT, AT+CMGF=1 and AT+CMGS are known here. Any other command, such as ATE0, gets
            // ERROR, whereas a real modem answers OK to it.
            if (command.StartsWith("AT+CMGS=\"", StringComparison.OrdinalIgnoreCase) && command.EndsWith("\""))
            {
                _number = command.Substring(9, command.Length - 10);
                Answer("\r\n> ");
            }
            else if (command.Equals("AT", StringComparison.OrdinalIgnoreCase) || command.Equals("AT+CMGF=1", StringComparison.OrdinalIgnoreCase))
                Answer("\r\nOK\r\n");
            else
                Answer("\r\nERROR\r\n");
        }

        private void Answer(string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            _port.Write(bytes, 0, bytes.Length);
            _port.Flush();
        }

        public void Dispose()
        {
            _stopped = true;
            _port.Dispose();
        }
    }
}
