/*
 * Sends one command over a connected socket and returns the reply as an AnswerResult, with the
 * same length-byte framing and two-stage polling as the serial version. sendMessageAndReciveAnswer
 * checks the socket, switches it to non-blocking mode, drains leftover bytes and sends the
 * command. It then waits for the first bytes and for the remainder, each up to a configured
 * timeout. A complete reply goes to liastAddResult, where an "AARQ" reply reaches analysisConnect
 * and updates the static connection state in BasicClass. Every failure, including a caught
 * SystemException, returns the empty result with DesribError, and some of them also close and
 * dispose the socket.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using DefinitionLibrary;

namespace TPLLibrary
{
    /// <summary>
    /// The socket and the metodaddItemListBox and metodaddAllItemListBox hooks are inherited from
    /// MetodCommunication.
    /// </summary>
    public class SocetCommunication : MetodCommunication
    {
        /// <summary>
        /// Byte 2 of a reply counts the bytes after the first two, so a complete reply has
        /// inputData[2] + 2 bytes. Unlike the serial version, a SystemException is reported and the
        /// error result returned instead of being rethrown.
        /// </summary>
        override public AnswerResult sendMessageAndReciveAnswer(DefinitionLibrary.Command sendMessage)
        {
            // This is a reference to the shared socket, so closing or disposing it here affects
            // every later call.
            Socket socket11 = socket;
            AnswerResult answerResult = AnswerResult.createAnswerResult(new Byte[0], sendMessage);

            // A null socket returns before any configuration value is read.
            if (socket11 == null) //если не создан класс
            {
                metodaddItemListBox("Сокет не создан");
                metodaddAllItemListBox("Сокет не создан");
                answerResult.DesribError = "Сокет не создан";
                BasicClass.logger.Info("Сокет не создан ");
                return answerResult;
            }

            // In non-blocking mode Receive throws rather than waits when no data is there. That is
            // why Receive is called only once Available reports bytes, and why the loops below do
            // the waiting.
            if (socket11.Blocking == true)
            {
                socket11.Blocking = false;
            }


            // A disconnected socket ends the call with an error result and is left as it is.
            if (socket11.Connected == false) // если сокет закрыт
            {
                if (socket11.Blocking == true)
                {

                    metodaddItemListBox("Сокет заблокирован");
                    metodaddAllItemListBox("Сокет заблокирован");
                    answerResult.DesribError = "Сокет заблокирован ";
                    BasicClass.logger.Info("Сокет не заблокирован");
                    return answerResult;
                }


                metodaddItemListBox("Сокет не открыт");
                metodaddAllItemListBox("Сокет не открыт");
                answerResult.DesribError = "Сокет не открыт ";
                BasicClass.logger.Info("Сокет не открыт");
                return answerResult;


            }

            if (socket11.Connected == false) //если сокет закрыт
            {
                metodaddItemListBox("Сокет не открыт");
                metodaddAllItemListBox("Сокет не открыт");
                answerResult.DesribError = "Сокет не открыт ";
                BasicClass.logger.Info("Сокет не открыт");
                return answerResult;
            }


            // Both timeouts are milliseconds from configuration: the first bounds the wait for the
            // first bytes, the second the wait for the rest. They are read before the try, so a
            // value Convert.ToInt64 cannot parse throws to the caller.
            long timeoutA = Convert.ToInt64(BasicClass.metodParametersConfigFile("IpTimeoutBetweenOctets"));
            long timeoutB = Convert.ToInt64(BasicClass.metodParametersConfigFile("IpTimeoutOfInactivit"));

            try
            {
                if (socket11.Connected == true)
                {
                    metodaddItemListBox("Tx= " + sendMessage.commnad);
                    metodaddAllItemListBox("Tx= " + sendMessage.commnad);
                    //сначала читаем, вдруг в сокете есть оставшиеся данные

                    int q = 0;

                    // Bytes already waiting are read and discarded so that leftovers from an
                    // earlier exchange are not taken as this reply.
                    q = socket11.Available;

                    if (q > 0)
                    {
                        Byte[] buffer2 = new byte[q];
                        socket11.Receive(buffer2);
                    }

                    // str_To_Byte converts the command text to bytes, which are copied into the
                    // array that Send transmits.
                    List<byte> M_Out = DefinitionLibrary.BasicClass.str_To_Byte(sendMessage.commnad);
                    byte[] sendData = new Byte[M_Out.Count];
                    for (int i = 0; i < M_Out.Count; i++)
                    {
                        sendData[i] = M_Out[i];
                    }
                    socket11.Send(sendData);


                    //метод чтения

                    int slen = socket11.Available; //читаем количество принятых байт

                    // a holds the milliseconds since startTicks, and the loop ends when it reaches
                    // timeoutA.
                    long a = (int)0;
                    long ticksToWait = timeoutA;
                    int slen1 = 0;
                    DateTime DateTime11 = DateTime.Now;
                    long startTicks = DateTime11.Ticks;
                    while (ticksToWait > a)
                    {
                        System.Threading.Thread.Sleep(10);
                        slen = socket11.Available;
                        // More than 3 means at least 4 bytes are waiting; with exactly 3, polling
                        // continues until the timeout, and those bytes are still read below.
                        if (slen > 3)
                        {
                            break; //выходим если уже приняли 3 байта (минимум) - дальше будем принимать следующую порцию
                        }
                        a = (DateTime.Now.Ticks - startTicks) / TimeSpan.TicksPerMillisecond; //TimeSpan.TicksPerMillisecond (10000) - не подглючит в р-не 40 секунд
                    }

                    // This takes everything waiting now; with nothing waiting, Receive is skipped
                    // and slen 0 leads to the error below.
                    slen = socket11.Available; //читаем количество принятых байт

                    Byte[] inputData = new Byte[slen];
                    if (slen > 0)
                    {
                        socket11.Receive(inputData);
                    }


                    // Fewer than 3 bytes leaves no length byte at index 2, and the socket is not
                    // closed.
                    if (slen < 3)
                    {
                        metodaddItemListBox("ОШИБКА ЧТЕНИЯ - Длина считанного массива = " + slen.ToString());
                        metodaddAllItemListBox("ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше = " + slen.ToString());
                        BasicClass.logger.Error("ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше = " + slen.ToString());
                        answerResult.DesribError = "ОШИБКА ЧТЕНИЯ -Длина считанного массива меньше 3 = " + slen.ToString();
                        return answerResult;
                    }
                    // Example: slen = 20 with inputData[2] = 18 is complete. inputData[2] = 25
                    // means 27 bytes are expected and 7 more must arrive. inputData[2] = 10 means
                    // more bytes than announced, which goes to the else branch below.
                    int lenAnswer = inputData[2];

                    if (lenAnswer == slen - 2) //если приняли весь ответ - можно его обрабатывать
                    {
                        string S = BasicClass.massivByteToString(inputData);
                        metodaddItemListBox("Rx= " + S);
                        metodaddAllItemListBox("Rx= " + S);
                        BasicClass.logger.Trace("Rx= " + S);

                        // A reply joined from two reads below is passed to liastAddResult too.
                        liastAddResult(sendMessage.describCommand, S, sendMessage.typeAtribOrMetod);
                        answerResult = AnswerResult.createAnswerResult(inputData, sendMessage);
                        return answerResult;
                    }
                    else
                    {
                        if (inputData[2] > slen - 2)//если приняли не весь ответ - нужно ждать, пока не примем
                        {
                            // The clock restarts so that timeoutB counts from the end of the first
                            // read; polling here is every 1 ms.
                            a = 0;
                            startTicks = DateTime.Now.Ticks;
                            while (timeoutB > a)  //ждем слудующие порции до истечения time out
                            {
                                System.Threading.Thread.Sleep(1);
                                slen1 = socket11.Available;
                                // slen1 only counts waiting bytes, which are read after the loop.
                                if (slen + slen1 >= lenAnswer + 2) //если приняли весь ответ - выходим из цикла
                                {
                                    break; //если приняли весь ответ ( slen - количество принятых ранее байт) - выходим из цикла
                                }
                                a = (DateTime.Now.Ticks - startTicks) / TimeSpan.TicksPerMillisecond; //TimeSpan.TicksPerMillisecond (10000) - не подглючит в р-не 40 секунд
                            }
                            // If the reply is still short when timeoutB ends, the error names the
                            // expected length, the total seen and the first chunk, and the socket
                            // is not closed.
                            if (slen + slen1 < lenAnswer + 2)
                            {
                                metodaddItemListBox("ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше заданной lenAnswer= " + lenAnswer.ToString() + "  q+q1= " + (slen + slen1).ToString() + " " + DefinitionLibrary.BasicClass.massivByteToString(inputData));
                                metodaddAllItemListBox("ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше заданной lenAnswer= " + lenAnswer.ToString() + "   q+q1= " + (slen + slen1).ToString() + " " + DefinitionLibrary.BasicClass.massivByteToString(inputData));
                                answerResult.DesribError = "ОШИБКА ЧТЕНИЯ -Длина считанного массива меньше заданной lenAnswer = " + lenAnswer.ToString() + "  q + q1 = " + (slen + slen1).ToString();
                                BasicClass.logger.Error("ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше заданной lenAnswer= " + lenAnswer.ToString() + "q+q1= " + (slen + slen1).ToString() + " " + DefinitionLibrary.BasicClass.massivByteToString(inputData));
                                return answerResult;
                            }

                            if (slen1 > 0)
                            {   //если что-то принято - нужно считать
                                // Available is taken again to include bytes that came after the
                                // last poll, so the joined reply can exceed lenAnswer + 2. For
                                // example, slen 20, lenAnswer 25, 7 bytes counted and 9 waiting
                                // now give a 29-byte result.
                                slen1 = socket11.Available;
                                Byte[] inputData1 = new Byte[slen1];

                                socket11.Receive(inputData1);


                                Byte[] res = joinMassiv(inputData, inputData1);

                                string S1 = BasicClass.massivByteToString(res);
                                metodaddItemListBox("Rx= " + S1);
                                metodaddAllItemListBox("Rx= " + S1);
                                // A joined reply is logged at Info level, while a single-read
                                // reply is logged at Trace.
                                BasicClass.logger.Info("Rx= " + S1);

                                liastAddResult(sendMessage.describCommand, S1, sendMessage.typeAtribOrMetod);
                                answerResult = AnswerResult.createAnswerResult(res, sendMessage);
                                return answerResult;
                            }
                        }
                        else //если что-то не так
                        {
                            // A first read longer than inputData[2] + 2 bytes ends here: the local
                            // endpoint is logged, and the socket is closed and disposed before the
                            // error result returns.
                            metodaddItemListBox("Cокет не открыт " + socket11.LocalEndPoint.ToString());
                            metodaddAllItemListBox("Cокет не открыт " + socket11.LocalEndPoint.ToString());
                            answerResult.DesribError = "Cокет не открыт";
                            BasicClass.logger.Info("Cокет не открыт " + socket11.LocalEndPoint.ToString());
                            socket11.Close();
                            socket11.Dispose();
                            return answerResult;
                        }
                    }
                }



                // This is reached when Connected was false at the check above; the remote endpoint
                // goes into each message, and the socket is closed and disposed.
                if (socket11.Connected == false)
                {
                    metodaddItemListBox("Сокет не открыт " + socket11.RemoteEndPoint.ToString());
                    metodaddAllItemListBox("Сокет не открыт " + socket11.RemoteEndPoint.ToString());
                    answerResult.DesribError = "Сокет не открыт не открыт " + socket11.RemoteEndPoint.ToString();
                    BasicClass.logger.Info("Сокет не открыт " + socket11.RemoteEndPoint.ToString());
                    socket11.Close();
                    socket11.Dispose();
                    return answerResult;
                }

                return answerResult;
            }
            catch (System.SystemException exception)
            {
                // The exception details plus the local endpoint go to both hooks, to DesribError
                // and to the error log. The socket is then closed and disposed, and the error
                // result is returned.
                metodaddItemListBox("ОШИБКА ДЕКОДИРОВАНИЯ " + exception.Message + " " + exception.Source + " " + exception.StackTrace.ToString() + socket11.LocalEndPoint.ToString());
                metodaddAllItemListBox("ОШИБКА ДЕКОДИРОВАНИЯ " + exception.Message + " " + exception.Source + " " + exception.StackTrace.ToString() + socket11.LocalEndPoint.ToString());
                answerResult.DesribError = "ОШИБКА ЧТЕНИЯ ДАННЫХ " + exception.Message + " " + exception.Source + " " + exception.StackTrace.ToString() + socket11.LocalEndPoint.ToString();
                DefinitionLibrary.BasicClass.logger.Error(exception.Message + " " + exception.Source + " " + exception.StackTrace.ToString() + socket11.LocalEndPoint.ToString());
                socket11.Close();
                socket11.Dispose();
                return answerResult;
            }
        }



        /// <summary>
        /// Handles a received reply by command description. Nothing happens for an empty
        /// describCommand or a typeRequest other than 1; "AARQ" goes to analysisConnect,
        /// "SupportConnection" returns at once, and any other description is split on commas.
        /// Exceptions are logged and not rethrown, so the returned AnswerResult is unaffected.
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
        /// and 1 otherwise; liastAddResult does not use this value.
        /// </summary>
        private int analysisConnect(string AARE)
        {
            Byte[] result = BasicClass.analysisAARE(AARE);

            // A first byte of 0xFF is reported as an invalid response format.
            if (result[0] == 0xFF)
            {
                metodaddItemListBox("Invalid response format");
                metodaddAllItemListBox("Invalid response format");
                return 1;
            }

            // Acceptance sets static fields of BasicClass, so the change is visible to every
            // instance, CommPortCommunication included.
            if (result[0] == 0 && result[1] == 0)
            {
                BasicClass.DlamsCosemConnect = true;
                BasicClass.lastByteTypeFrame = 0x10;
                return 0;
            }

            // A nonzero first byte reports the second byte as the error code; a zero first byte
            // followed by a nonzero one ends at return 1 without a message.
            if (result[0] != 0)
            {
                metodaddItemListBox("NOT CONNECT. Error code " + result[1].ToString());
                metodaddAllItemListBox("NOT CONNECT. Error code " + result[1].ToString());
                BasicClass.logger.Info("NOT CONNECT. Error code " + result[1].ToString());
                return 1;
            }
            return 1;
        }

        /// <summary>
        /// Returns a new array with mb followed by mb1 and leaves both inputs unchanged; for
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
