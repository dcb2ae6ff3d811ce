/*
 * Sends an SMS through a modem on a serial port using AT commands. It first switches the modem to
 * text mode, then sends the quoted number and the message ended by Ctrl-Z. After each command,
 * SendCommandAsync polls the port until it reads OK or ERROR. SendTextAsync returns false on ERROR
 * and throws if neither reply arrives within 5 seconds.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;

namespace Syretec.PaD.Services
{
    public class SmsService : ISmsService
    {
        public async Task<bool> SendTextAsync(string comPort, string msisdn, string message)
        {
            // Stays false when the text-mode command gets ERROR, so no message is sent.
            var result = false;
            string command;

            using (var serialPort = new SerialPort(comPort))
            {
                try
                {
                    serialPort.Encoding = Encoding.ASCII;

                    serialPort.Open();

                    command = "AT+CMGF=1\r";

                    result = await SendCommandAsync(serialPort, command, 5000); // Текстовый режим СМС

                    if (result)
                    {
                        // The number loses quote, CR, LF, Ctrl-Z and Esc so it cannot break out of
                        // its quoted field. The message loses Ctrl-Z and Esc because Ctrl-Z
                        // submits the text and Esc cancels it.
                        command = "AT+CMGS=\"" + RemoveChars(msisdn, "\"\r\n\x1a\x1b") + "\"\r" + RemoveChars(message, "\x1a\x1b") + "\x1a\r";

                        result = await SendCommandAsync(serialPort, command, 5000); // Отправка СМС и ожидание ответа

                        if (result)
                        {
                            serialPort.Close();
                        }
                    }
                }
                catch
                {
                    if (serialPort.IsOpen)
                    {
                        serialPort.Close();
                    }

                    // The port is closed before the exception goes to the caller, including the
                    // timeout exception from SendCommandAsync.
                    throw;
                }
            }

            return result;
        }

        private async Task<bool> SendCommandAsync(SerialPort serialPort, string cmd, int timeoutMs)
        {
            string result;

            var cmds = cmd.Split('\n');

            Func<string> readTask = () => serialPort.ReadExisting();

            var stopWatch = new Stopwatch();

            // Each '\n'-separated piece is written with a 100 ms pause after it.
            for (int i = 0; i < cmds.Length; i++)
            {
                var c = cmds[i];

                serialPort.Write(c); // Отправка команды

                await Task.Delay(100); // Задержка
            }

            stopWatch.Start();

            result = string.Empty;

            // Polls every 100 ms. OK is checked before ERROR, so a read holding both counts as
            // success.
            while (timeoutMs > stopWatch.ElapsedMilliseconds) // Ожидание ответа
            {
                result = await Task.Run(readTask); // Асинхронное чтение ответа

                if (result.Contains("OK")) // Ответ успешно получен
                {
                    return true;
                }

                if (result.Contains("ERROR"))
                {
                    return false;
                }

                await Task.Delay(100);
            }

            // Reached only when the timeout passes with neither reply; the message is just the
            // class name.
            throw new Exception(GetType().Name);
        }

        /// <summary>
        /// Returns null or empty input unchanged. For example, "+1\"23" with forbidden "\"" gives
        /// "+123".
        /// </summary>
        private static string RemoveChars(string value, string forbidden)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var builder = new StringBuilder(value.Length);

            foreach (var ch in value)
            {
                if (forbidden.IndexOf(ch) < 0)
                {
                    builder.Append(ch);
                }
            }

            return builder.ToString();
        }
    }
}
