/*
 * Sends one command over a serial port and returns the device's reply as an AnswerResult.
 * sendMessageAndReciveAnswer opens the port when needed, clears both buffers and writes the
 * command bytes. It then polls for the first bytes of the reply and, guided by the length byte at
 * index 2, polls again until the rest arrives or a timeout ends. A complete reply goes to
 * liastAddResult, which for an "AARQ" command hands it to analysisConnect to set static connection
 * state in BasicClass. Failures return an empty result carrying DesribError, while a
 * SystemException is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using DefinitionLibrary;

namespace TPLLibrary
{
    /// <summary>
    /// The serialPort it works on and the metodaddItemListBox and metodaddAllItemListBox hooks are
    /// inherited from MetodCommunication.
    /// </summary>
    public class CommPortCommunication : MetodCommunication
    {
        /// <summary>
        /// The code relies on this framing: byte 2 of a reply counts the bytes after the first two,
        /// so a complete reply is inputData[2] + 2 bytes long. Success returns a result built from
        /// the whole reply, and other outcomes return the empty result made at the start with
        /// DesribError set.
        /// </summary>
        override public AnswerResult sendMessageAndReciveAnswer(DefinitionLibrary.Command sendMessage)
        {
            // This is a reference to the shared port, so closing or disposing it here affects
            // later calls that use serialPort.
            SerialPort serialPort11 = serialPort;

            // The waits are fixed in milliseconds: timeoutA bounds the wait for the first bytes,
            // and timeoutB bounds the wait for the rest.
            int timeoutA = 1000;
            int timeoutB = 1000;


            AnswerResult answerResult = AnswerResult.createAnswerResult(new Byte[0], sendMessage);
            try
            {

                // Open throws if the port cannot be opened, and that exception reaches the catch
                // at the end.
                if (serialPort11.IsOpen == false)
                    serialPort11.Open();

                if (serialPort11.IsOpen == true)
                {
                    // Clearing both buffers first keeps bytes left from an earlier exchange from
                    // being read as this reply.
                    serialPort11.DiscardOutBuffer();
                    serialPort11.DiscardInBuffer();

                    metodaddItemListBox("Tx= " + sendMessage.commnad);
                    metodaddAllItemListBox("Tx= " + sendMessage.commnad);

                    // str_To_Byte converts the command text to bytes, and the loop copies the list
                    // into the array that Write sends.
                    List<byte> M_Out = DefinitionLibrary.BasicClass.str_To_Byte(sendMessage.commnad);
                    byte[] sendData = new Byte[M_Out.Count];
                    for (int i = 0; i < M_Out.Count; i++)
                    {
                        sendData[i] = M_Out[i];
                    }
                    serialPort11.Write(sendData, 0, M_Out.Count);


                    int q = 0;

                    // a holds the milliseconds elapsed since startTicks, so this first wait lasts
                    // at most about timeoutA, one second.
                    long a = (int)0;
                    long ticksToWait = (int)timeoutA;
                    int slen = 0;
                    int slen1 = 0;
                    DateTime DateTime11 = DateTime.Now;
                    long startTicks = DateTime11.Ticks;
                    while (ticksToWait > a)
                    {
                        System.Threading.Thread.Sleep(10);
                        slen = serialPort11.BytesToRead;
                        // The test is more than 3, so the wait ends once at least 4 bytes are
                        // waiting; with exactly 3 it runs to the timeout, and those 3 are still
                        // read below.
                        if (slen > 3)
                        {
                            break; //выходим если уже приняли 3 байта (минимум) - дальше будем принимать следующую порцию
                        }
                        a = (DateTime.Now.Ticks - startTicks) / TimeSpan.TicksPerMillisecond; //TimeSpan.TicksPerMillisecond (10000) - не подглючит в р-не 40 секунд
                    }


                    // This reads everything waiting now, which can be more than the bytes that
                    // ended the wait, or nothing if the timeout expired.
                    q = serialPort11.BytesToRead;

                    Byte[] inputData = new Byte[q];
                    serialPort11.Read(inputData, 0, q);

                    // Fewer than 3 bytes leaves no length byte at index 2, and the error returns
                    // with the port left open.
                    if (q < 3)
                    {
                        metodaddItemListBox("ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше 3");
                        metodaddAllItemListBox("ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше 3");
                        BasicClass.logger.Error("ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше 3");
                        answerResult.DesribError = "ОШИБКА ЧТЕНИЯ -Длина считанного массива меньше 3";
                        return answerResult;
                    }
                    // Example: q = 9 with inputData[2] = 7 gives 7 == 9 - 2, a complete reply.
                    // inputData[2] = 12 means 14 bytes are expected and 5 more must arrive.
                    // inputData[2] = 5 means more bytes than announced, and the call ends at the
                    // error after this block.
                    int lenAnswer = inputData[2];

                    if (lenAnswer == q - 2) //если приняли весь ответ - можно его обрабатывать
                    {
                        string S = BasicClass.massivByteToString(inputData);
                        metodaddItemListBox("Rx= " + S);
                        metodaddAllItemListBox("Rx= " + S);
                        DefinitionLibrary.BasicClass.logger.Trace("Rx= " + S);

                        // A reply joined from two reads below goes through liastAddResult too.
                        liastAddResult(sendMessage.describCommand, S, sendMessage.typeAtribOrMetod);
                        answerResult = AnswerResult.createAnswerResult(inputData, sendMessage);
                        return answerResult;
                    }
                    else
                    {
                        if (inputData[2] > q - 2)//если приняли не весь ответ - нужно ждать, пока не прия
                        {
                            // The clock restarts so that timeoutB counts from the end of the first
                            // read; polling here is every 5 ms.
                            a = 0;
                            startTicks = DateTime.Now.Ticks;
                            while (timeoutB > a)  //ждем слудующие порции до истечения time out
                            {
                                System.Threading.Thread.Sleep(5);
                                slen1 = serialPort11.BytesToRead;
                                // slen1 only counts waiting bytes; nothing is read inside the
                                // loop, so they stay in the input buffer until read below.
                                if (q + slen1 >= lenAnswer + 2) //если приняли весь ответ - выходим из цикла
                                {
                                    break; //если приняли весь ответ ( q - количество принятых ранее байт) - выходим из цикла
                                }
                                a = (DateTime.Now.Ticks - startTicks) / TimeSpan.TicksPerMillisecond; //TimeSpan.TicksPerMillisecond (10000) - не подглючит в р-не 40 секунд
                            }
                            // If the reply is still short when timeoutB ends, the message shows
                            // the expected length, the total seen (q + slen1) and the first chunk,
                            // and the port stays open.
                            if (q + slen1 < lenAnswer + 2)
                            {
                                metodaddItemListBox("ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше заданной lenAnswer= " + lenAnswer.ToString() + "  q+q1= " + (q + slen1).ToString() + " " + DefinitionLibrary.BasicClass.massivByteToString(inputData)); ;
                                metodaddAllItemListBox("ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше заданной lenAnswer= " + lenAnswer.ToString() + "   q+q1= " + (q + slen1).ToString() + " " + DefinitionLibrary.BasicClass.massivByteToString(inputData));
                                answerResult.DesribError = "ОШИБКА ЧТЕНИЯ -Длина считанного массива меньше заданной lenAnswer = " + lenAnswer.ToString() + "  q + q1 = " + (q + slen1).ToString();
                                DefinitionLibrary.BasicClass.logger.Error("ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше заданной lenAnswer= " + lenAnswer.ToString() + "q+q1= " + (q + slen1).ToString() + " " + DefinitionLibrary.BasicClass.massivByteToString(inputData));
                                return answerResult;
                            }

                            if (slen1 > 0)
                            {   //если что-то принято - нужно считать
                                // BytesToRead is taken again because bytes may have arrived since
                                // the last poll. All of them are read, so the joined reply can be
                                // longer than lenAnswer + 2. For example, q = 10, lenAnswer = 12,
                                // 4 bytes counted in the loop and 5 waiting now give a 15-byte
                                // result.
                                slen1 = serialPort11.BytesToRead;
                                Byte[] inputData1 = new Byte[slen1];
                                serialPort11.Read(inputData1, 0, slen1);



                                Byte[] res = joinMassiv(inputData, inputData1);

                                string S1 = BasicClass.massivByteToString(res);
                                metodaddItemListBox("Rx= " + S1);
                                metodaddAllItemListBox("Rx= " + S1);

                                liastAddResult(sendMessage.describCommand, S1, sendMessage.typeAtribOrMetod);
                                answerResult = AnswerResult.createAnswerResult(res, sendMessage);
                                return answerResult;
                            }
                        }
                    }
                    // Reached when no further bytes were read, or when the first read held more
                    // than lenAnswer + 2 bytes. The port is closed and disposed, and the empty
                    // result returns with DesribError.
                    answerResult.DesribError = "ОШИБКА ЧТЕНИЯ -Длина считанного массива не равна заданной lenAnswer = " + lenAnswer.ToString() + "  q = " + q.ToString();
                    serialPort11.Close();
                    serialPort11.Dispose();
                    return answerResult;
                }
                else
                {
                    // This is reached when Open returned but IsOpen still reads false; the port
                    // name is logged at Info level, and the port is closed and disposed.
                    metodaddItemListBox("Коммуникационный порт не открыт");
                    metodaddAllItemListBox("Коммуникационный порт не открыт");
                    answerResult.DesribError = "Коммуникационный порт не открыт";
                    DefinitionLibrary.BasicClass.logger.Info("Коммуникационный порт не открыт  " + serialPort11.PortName);

                    serialPort11.Close();
                    serialPort11.Dispose();
                    return answerResult;
                }
            }
            catch (System.SystemException exception)
            {
                // The message, source and stack trace go to both hooks, to DesribError and to the
                // error log. The port is then disposed, and throw passes the same exception on to
                // the caller.
                metodaddItemListBox("ОШИБКА ДЕКОДИРОВАНИЯ " + exception.Message + " " + exception.Source + " " + exception.StackTrace.ToString());
                metodaddAllItemListBox("ОШИБКА ДЕКОДИРОВАНИЯ " + exception.Message + " " + exception.Source + " " + exception.StackTrace.ToString());
                answerResult.DesribError = "ОШИБКА ЧТЕНИЯ ДАННЫХ " + exception.Message + " " + exception.Source + " " + exception.StackTrace.ToString();
                DefinitionLibrary.BasicClass.logger.Error(exception.Message + " " + exception.Source + " " + exception.StackTrace.ToString());
                serialPort11.Dispose();
                throw;
            }
        }




        /// <summary>
        /// Builds a SerialPort from values read through metodParametersConfigFile, without opening
        /// it. Port name, baud rate and data bits are used as given. Parity, stop bits, RTS and DTR
        /// are matched against fixed labels, and a value that matches no label leaves the
        /// SerialPort default. The bare catch returns the port with whatever was applied before the
        /// failure: for example, a non-numeric "Baudrate" makes Convert.ToInt32 throw, and all
        /// later settings keep their defaults.
        /// </summary>
        private SerialPort CreateSerialPort()
        {

            SerialPort serialPort111 = new SerialPort();
            try
            {
                serialPort111.PortName = BasicClass.metodParametersConfigFile("Serialport");
                serialPort111.BaudRate = Convert.ToInt32(BasicClass.metodParametersConfigFile("Baudrate"));
                serialPort111.DataBits = Convert.ToInt32(BasicClass.metodParametersConfigFile("Byte"));

                string st = BasicClass.metodParametersConfigFile("Parity");
                if (st == "Нет контроля")
                    serialPort111.Parity = Parity.None;
                if (st == "До четного")
                    serialPort111.Parity = Parity.Even;
                if (st == "До нечетного")
                    serialPort111.Parity = Parity.Odd;
                if (st == "Всегда один")
                    serialPort111.Parity = Parity.Mark;
                if (st == "Всегда ноль")
                    serialPort111.Parity = Parity.Space;


                // The labels use a comma as decimal separator, so "1,5" selects OnePointFive,
                // while "1.5" matches nothing and keeps the default.
                string st1 = BasicClass.metodParametersConfigFile("Stopbyte");
                if (st1 == "1")
                    serialPort111.StopBits = StopBits.One;
                if (st1 == "0")
                    serialPort111.StopBits = StopBits.None;
                if (st1 == "2")
                    serialPort111.StopBits = StopBits.Two;
                if (st1 == "1,5")
                    serialPort111.StopBits = StopBits.OnePointFive;


                serialPort111.WriteBufferSize = 4096;

                serialPort111.Handshake = Handshake.None;

                string st2 = BasicClass.metodParametersConfigFile("RtsEnable");
                if (st2 == "Выключен")
                    serialPort111.RtsEnable = false;
                if (st2 == "Включен")
                    serialPort111.RtsEnable = true;

                string st3 = BasicClass.metodParametersConfigFile("DtrEnable");
                if (st3 == "Выключен")
                    serialPort111.DtrEnable = false;
                if (st3 == "Включен")
                    serialPort111.DtrEnable = true;
                return serialPort111;
            }
            catch
            {
                return serialPort111;
            }
        }



        /// <summary>
        /// Handles a received reply according to the command description. An empty describCommand
        /// or a typeRequest other than 1 does nothing. "AARQ" passes the reply text to
        /// analysisConnect, "SupportConnection" returns at once, and any other description is split
        /// on commas. Exceptions are logged and not rethrown, so they do not change the
        /// AnswerResult the caller gets.
        /// </summary>
        private void liastAddResult(string describCommand, string answer1, int typeRequest)
        {
            if (describCommand == string.Empty)
            {
                return;
            }
            try
            {
                if (typeRequest == 1) //для атрибутов
                {
                    if (describCommand == "AARQ")
                    {
                        analysisConnect(answer1);
                        return;
                    }
                    if (describCommand == "SupportConnection")
                    {
                        return;
                    }


                    string[] stringAnswer1 = describCommand.Split(','); //массив разделенный запятыми
                }
            }
            catch (System.SystemException exception)
            {
                metodaddItemListBox("ERROR " + describCommand + " " + exception.Message + " " + exception.Source + " " + exception.StackTrace.ToString());
                metodaddAllItemListBox("ERROR " + describCommand + " " + exception.Message + " " + exception.Source + " " + exception.StackTrace.ToString());
                DefinitionLibrary.BasicClass.logger.Error("ERROR " + describCommand + " " + exception.Message + " " + exception.Source + " " + exception.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Checks an association reply through BasicClass.analysisAARE and returns 0 on acceptance
        /// and 1 otherwise; liastAddResult does not use the returned value.
        /// </summary>
        private int analysisConnect(string AARE)
        {
            Byte[] result = DefinitionLibrary.BasicClass.analysisAARE(AARE);

            // A first byte of 0xFF is reported as an invalid response format.
            if (result[0] == 0xFF)
            {
                metodaddItemListBox("Invalid response format");
                metodaddAllItemListBox("Invalid response format");
                return 1;
            }

            // Both leading bytes zero mean acceptance. DlamsCosemConnect and lastByteTypeFrame are
            // static fields of BasicClass, so every instance sees the change.
            if (result[0] == 0 && result[1] == 0)
            {
                DefinitionLibrary.BasicClass.DlamsCosemConnect = true;
                DefinitionLibrary.BasicClass.lastByteTypeFrame = 0x10;
                return 0;
            }

            // A nonzero first byte reports the second byte as the error code; a zero first byte
            // with a nonzero second byte reaches the final return 1 without any message.
            if (result[0] != 0)
            {
                metodaddItemListBox("NOT CONNECT. Error code " + result[1].ToString());
                metodaddAllItemListBox("NOT CONNECT. Error code " + result[1].ToString());
                DefinitionLibrary.BasicClass.logger.Info("NOT CONNECT. Error code " + result[1].ToString());
                return 1;
            }
            return 1;
        }

        /// <summary>
        /// Returns a new array holding mb followed by mb1 and leaves both inputs unchanged; for
        /// example, {1, 2} and {3} give {1, 2, 3}.
        /// </summary>
        private Byte[] joinMassiv(Byte[] mb, Byte[] mb1)
        {
            Byte[] mm = new Byte[mb.Length + mb1.Length];
            for (int i = 0; i < mb.Length; i++)
            {
                mm[i] = mb[i];
            }
            for (int i = 0; i < mb1.Length; i++)
            {
                mm[i + mb.Length] = mb1[i];
            }
            return mm;

        }


    }
}
