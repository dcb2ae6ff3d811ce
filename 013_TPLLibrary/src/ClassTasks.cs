/*
 * Exchanges request frames with a device over a serial port or socket and collects each answer as
 * an AnswerResult. The constructor takes a communication object from a factory and binds its
 * send-and-receive method to sendMessageAndReciveAnswer, which every flow method calls.
 * sendMessageAndReciveAnswerXX and sendMessageAndReciveAnswerOld work on cPort directly and treat
 * the third answer byte as the frame length. The flows cover a prepared command list, a profile
 * read built from text descriptors with cancellation, and block writes split into groups of about
 * 80 bytes. For block-answer kinds, the flows keep requesting the next block while
 * analisBlockAnswer returns a block number. All flows share BasicClass.lastByteTypeFrame: each
 * request is built from its current value, then nextInformByte advances it.
 */
using DefinitionLibrary;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace TPLLibrary {
    /// <summary>
    /// Класс отправки и получения сообщений по каналу связи
    /// </summary>
    public class ClassTasks {
        /// <summary>
        /// Invoked without a null check by the exchange and error paths, mostly paired with
        /// metodaddAllItemListBox and given the same text, so both must be set before any exchange
        /// runs.
        /// </summary>
        public dgaddItemListBox metodaddItemListBox;
        public dgaddItemListBox metodaddAllItemListBox;
        public dgProgress process;
        /// <summary>
        /// Called as (current, total) only when non-null; the profile read also calls it with (0,
        /// 1) to reset the display when it is cancelled inside a block sequence.
        /// </summary>
        public dgToCircularProgressBar CircularProgress;
        /// <summary>
        /// Handed to the communication object once, in the constructor; assigning a new socket here
        /// later does not change the reference that object already holds.
        /// </summary>
        public Socket cSocket { get; set; }
        /// <summary>
        /// Used directly by sendMessageAndReciveAnswerXX and sendMessageAndReciveAnswerOld, and
        /// also passed to the communication object in the constructor; replacing it afterwards only
        /// affects the two direct methods.
        /// </summary>
        public SerialPort cPort { get; set; }
        /// <summary>
        /// Client address passed to every request builder in the flows, together with adrServer.
        /// </summary>
        private int adrClient;
        private int adrServer { get; }
        /// <summary>
        /// Total used for progress during block reads in executeFlowCmmandProfil, which reports
        /// progress only while it is above zero; the write-block methods overwrite it with their
        /// block count, or 0 when there are no blocks.
        /// </summary>
        public int maxRecord { get; set; }
        public List<Command> commands { get; set; }
        /// <summary>
        /// Время ожидания ответа
        /// </summary>
        public long  timeOut1 { get; } = 1000;
        /// <summary>
        /// Время ожижания ответа при дочитывании
        /// </summary>
        public long timeOut2 { get; } = 1000;
        /// <summary>
        /// Every flow method sends through this delegate, so reassigning this public field switches
        /// the transport for all of them at once; the direct port methods below are reached only by
        /// such a reassignment or by a direct call.
        /// </summary>
        public dgsendMessageAndReciveAnswer sendMessageAndReciveAnswer;
        /// <summary>
        /// Конструктор класса отправки сообщений
        /// </summary>
        /// <param name="cSocket"></param>
        /// <param name="cPort"></param>
        /// <param name="metodaddItemListBox"></param>
        /// <param name="adrClient"></param>
        /// <param name="adrServer"></param>
        public ClassTasks(Socket cSocket,SerialPort cPort,dgaddItemListBox metodaddItemListBox, int adrClient,int adrServer, dgaddItemListBox metodaddAllItemListBox) {
            this.cSocket = cSocket;
            this.cPort = cPort;
            this.metodaddItemListBox = metodaddItemListBox;
            this.adrClient = adrClient;
            this.adrServer = adrServer;
            // Starts at 1 so the profile read has a non-zero progress total before any block write
            // has set its own count.
            this.maxRecord = 1;
            this.metodaddAllItemListBox = metodaddAllItemListBox;

            // The factory returns the communication object for the "Direct HDLC" key; it receives
            // the same port, socket and both log delegates before its method is bound, so its
            // exchanges log to the same lists as this class.
            MetodCommunication communicationDlmsHdlc = FabricaCommunicationMetod.CreateFabricaCommunicationMetod().GetMetodCommunication("Direct HDLC");
            communicationDlmsHdlc.metodaddAllItemListBox = this.metodaddAllItemListBox;
            communicationDlmsHdlc.metodaddItemListBox = this.metodaddItemListBox;
            communicationDlmsHdlc.serialPort = this.cPort;
            communicationDlmsHdlc.socket = this.cSocket;
            // From here on, sendMessageAndReciveAnswer runs the communication object's method and
            // not sendMessageAndReciveAnswerXX.
            this.sendMessageAndReciveAnswer = new dgsendMessageAndReciveAnswer(communicationDlmsHdlc.sendMessageAndReciveAnswer);
        }
        /// <summary>
        /// Отправка данных по каналу связи
        /// </summary>
        /// <param name="sendMessage">Отправляемая  команда</param>
        /// <returns>Ответное сообщение</returns>
        public AnswerResult sendMessageAndReciveAnswerXX(Command sendMessage) {
            // Each failure path below returns this empty-answer result with DesribError filled in,
            // so callers detect failure from DesribError rather than from an exception.
            AnswerResult answerResult = AnswerResult.createAnswerResult(new byte[0], sendMessage);
            try {
                // A closed port is opened on demand; if Open throws, the catch below records the
                // error and disposes the port.
                if (!cPort.IsOpen) {
                    cPort.Open();
                }
                if (cPort.IsOpen) {

                    DateTime dt0 = DateTime.Now;
                    // Discarding both buffers drops bytes left over from an earlier exchange, so
                    // the length byte read below belongs to this answer.
                    cPort.DiscardOutBuffer();
                    cPort.DiscardInBuffer();
                    metodaddItemListBox($"Tx= {sendMessage.commnad}");
                    metodaddAllItemListBox($"Tx= {sendMessage.commnad}");
                    BasicClass.logger.Trace($"Tx= {sendMessage.commnad}");
                    int lenReadQuere = cPort.BytesToRead;
                    // The command text is converted to bytes and then copied into an array,
                    // because SerialPort.Write takes a byte[] with offset and count.
                    List<byte> lbyte = BasicClass.str_To_Byte(sendMessage.commnad);
                    byte[] mbyte = new byte[lbyte.Count];
                    for (int i = 0; i < lbyte.Count; i++) {
                        mbyte[i] = lbyte[i];
                    }
                    cPort.Write(mbyte, 0, lbyte.Count);
                    long dtStart = 0;
                    long dtDelta = 0;
                    int lenReadAnswer = 0;
                    int lenReadAnswer1 = 0;
                    DateTime start = DateTime.Now;
                    dtStart = start.Ticks;

                    // First wait: polls every 10 ms until more than 3 bytes are queued or timeOut1
                    // milliseconds have passed. A slow answer is read in part here and completed
                    // by the second wait.
                    while (dtDelta < timeOut1) {

                        Thread.Sleep(10);
                        lenReadAnswer = cPort.BytesToRead;

                        if (lenReadAnswer > 3) break;
                        // A tick is 100 ns, so dividing by 10,000 gives milliseconds: 2,500,000
                        // elapsed ticks give 250, still below the 1000 ms limit.
                        dtDelta = (DateTime.Now.Ticks - dtStart) / 10000; // в милисекундах
                    }
                    // The count is read again so that bytes arriving after the last poll are
                    // included in this single read.
                    lenReadAnswer = cPort.BytesToRead;
                    byte[] answerResult0 = new byte[lenReadAnswer];
                    cPort.Read(answerResult0, 0, lenReadAnswer);
                    // With fewer than three bytes there is no length byte at index 2; exactly
                    // three bytes pass this check even though the wait above asked for more than
                    // three.
                    if(lenReadAnswer < 3) {
                        metodaddItemListBox($"ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше 3");
                        metodaddAllItemListBox($"ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше 3");
                        BasicClass.logger.Error($"ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше 3");
                        answerResult.DesribError = "ОШИБКА ЧТЕНИЯ -Длина считанного массива меньше 3";
                        return answerResult;
                    }
                    // The third byte gives the frame length without the two flag bytes: 0x1E gives
                    // 30, so the whole frame is 32 bytes.
                    int len1 = answerResult0[2];

                    // The whole frame is already here when the length byte equals the bytes read
                    // minus 2. This path and the joined answer below pass the answer to
                    // liastAddResult, which updates the connection state after AARQ.
                    if (len1 == lenReadAnswer - 2) {
                        string ss1 = BasicClass.massivByteToString(answerResult0);
                        metodaddItemListBox($"Rx= {ss1}");
                        metodaddAllItemListBox($"Rx= {ss1}");
                        BasicClass.logger.Trace($"Rx= {ss1}");
                        liastAddResult(sendMessage.describCommand, ss1, sendMessage.typeAtribOrMetod);
                        
                        answerResult = AnswerResult.createAnswerResult(answerResult0, sendMessage);
                        return answerResult;
                    }

                    // The length byte promises more than has arrived. For example, with len1 = 30
                    // and 20 bytes read, 32 - 20 = 12 more bytes are needed.
                    if (answerResult0[2] > lenReadAnswer - 2) {
                        dtDelta = 0;
                        dtStart = System.DateTime.Now.Ticks;
                        // Polls every 5 ms for up to timeOut2 ms; lenReadAnswer1 is the number of
                        // bytes queued now but not yet read.
                        while (dtDelta < timeOut2) {
                            Thread.Sleep(5);
                            lenReadAnswer1 = cPort.BytesToRead;
                            if (lenReadAnswer + lenReadAnswer1 >=len1+2) break;
                            dtDelta = (DateTime.Now.Ticks - dtStart) / 10000; // в милисекундах
                        }
                        // The whole frame is len1 + 2 bytes: the length field leaves out the two flags.
                        if(lenReadAnswer+lenReadAnswer1 < len1+2) {
                            metodaddItemListBox($"ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше заданной lenAnswer= " + len1.ToString() + "  q+q1= " + (lenReadAnswer + lenReadAnswer1).ToString() + " " + BasicClass.massivByteToString(answerResult0));
                            metodaddAllItemListBox($"ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше заданной lenAnswer= " + len1.ToString() + "   q+q1= " + (lenReadAnswer + lenReadAnswer1).ToString() + " " + BasicClass.massivByteToString(answerResult0));
                            answerResult.DesribError = "ОШИБКА ЧТЕНИЯ -Длина считанного массива меньше заданной lenAnswer = " + len1.ToString() + "  q + q1 = " + (lenReadAnswer + lenReadAnswer1).ToString();
                            BasicClass.logger.Error($"ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше заданной lenAnswer= " + len1.ToString() + "q+q1= " + (lenReadAnswer + lenReadAnswer1).ToString() + " " + BasicClass.massivByteToString(answerResult0));
                            return answerResult;
                        }
                        // BytesToRead is taken again because more bytes can arrive after the last
                        // poll; everything queued is read, so the joined answer can be longer than
                        // len1 + 2.
                        if (lenReadAnswer1 > 0) {
                            lenReadAnswer1 = cPort.BytesToRead;
                            byte[] aRead1 = new byte[lenReadAnswer1];
                            cPort.Read(aRead1, 0, lenReadAnswer1);
                            // The second read is appended after the first one, keeping the order
                            // in which the bytes arrived.
                            byte[] answer1 = joinMassiv(answerResult0, aRead1);
                            string ss1 = BasicClass.massivByteToString(answer1);
                            metodaddItemListBox($"Rx= {ss1}");
                            metodaddAllItemListBox($"Rx= {ss1}");
                            BasicClass.logger.Info($"Rx= {ss1}");

                            liastAddResult(sendMessage.describCommand, ss1, sendMessage.typeAtribOrMetod);
                            answerResult = AnswerResult.createAnswerResult(answer1, sendMessage);
                            DateTime eh1 = DateTime.Now;
                            TimeSpan w1 = eh1 - dt0;
                            return answerResult;
                        }

                    }
                    
                    // This point is reached when the frame holds more bytes than its length byte
                    // promises, or when the second wait got no new bytes. The result is then still
                    // the empty one made at the start, with DesribError set.
                    answerResult.DesribError = "ОШИБКА ЧТЕНИЯ -Длина считанного массива не равна заданной lenAnswer = " + len1.ToString() + "  q = " + lenReadAnswer.ToString();
                    return answerResult;
                }
                // Reached only when Open returned without leaving the port open; the port is
                // closed and disposed before the error result is returned.
                metodaddItemListBox($"Коммуникационный порт не открыт");
                metodaddAllItemListBox($"Коммуникационный порт не открыт");
                answerResult.DesribError = "Коммуникационный порт не открыт";
                BasicClass.logger.Info($"Коммуникационный порт не открыт  {cPort.PortName}");
                cPort.Close();
                cPort.Dispose();
                return answerResult;

            }
            catch (System.SystemException ex) {
                // SystemException covers the IOException, TimeoutException,
                // UnauthorizedAccessException and InvalidOperationException that SerialPort
                // raises; the port is disposed and the empty result is returned with the exception
                // text.
                metodaddItemListBox($"ОШИБКА ДЕКОДИРОВАНИЯ {ex.Message} {ex.Source} {ex.StackTrace.ToString()}");
                metodaddAllItemListBox($"ОШИБКА ДЕКОДИРОВАНИЯ {ex.Message} {ex.Source} {ex.StackTrace.ToString()}");
                answerResult.DesribError = $"ОШИБКА ЧТЕНИЯ ДАННЫХ {ex.Message} {ex.Source} {ex.StackTrace.ToString()}";
                BasicClass.logger.Error($"{ex.Message} {ex.Source} {ex.StackTrace.ToString()}");
                cPort.Dispose();
                return answerResult;
            }

        }
        /// <summary>
        /// Same exchange as sendMessageAndReciveAnswerXX, but with a fixed 100 ms pause after the
        /// first wait, 50 ms polling, and completion judged against len1 instead of len1 + 2.
        /// </summary>
        public AnswerResult sendMessageAndReciveAnswerOld(Command sendMessage) {
            // Each failure path returns this empty result with DesribError set, as in
            // sendMessageAndReciveAnswerXX.
            AnswerResult answerResult = AnswerResult.createAnswerResult(new byte[0], sendMessage);
            try {
                if (!cPort.IsOpen) {
                    cPort.Open();
                }
                // Unlike sendMessageAndReciveAnswerXX, the buffers are not discarded and Tx is not
                // traced to the logger, so bytes still queued from an earlier exchange come first
                // in this answer.
                if (cPort.IsOpen) {
                    metodaddItemListBox($"Tx= {sendMessage.commnad}");
                    metodaddAllItemListBox($"Tx= {sendMessage.commnad}");
                    List<byte> lbyte = BasicClass.str_To_Byte(sendMessage.commnad);
                    byte[] mbyte = new byte[lbyte.Count];
                    for (int i = 0; i < lbyte.Count; i++) {
                        mbyte[i] = lbyte[i];
                    }
                    cPort.Write(mbyte, 0, lbyte.Count);
                    long dtStart = 0;
                    long dtDelta = 0;
                    int lenReadAnswer = 0;
                    int lenReadAnswer1 = 0;
                    DateTime start = DateTime.Now;
                    dtStart = start.Ticks;
                    while (dtDelta < timeOut1) {
                        Thread.Sleep(10);
                        lenReadAnswer = cPort.BytesToRead;
                        if (lenReadAnswer > 3) break;
                            dtDelta = (DateTime.Now.Ticks - dtStart) / 10000; // в милисекундах
                        }
                    // The fixed pause runs even when more than 3 bytes have already arrived. It
                    // lets more of the frame come in before the single read, so each exchange
                    // takes at least about 110 ms.
                    Thread.Sleep(100);
                    lenReadAnswer = cPort.BytesToRead;
                    byte[] answerResult0 = new byte[lenReadAnswer];
                    cPort.Read(answerResult0, 0, lenReadAnswer);
                    if (lenReadAnswer < 3) {
                        metodaddItemListBox($"ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше 3");
                        metodaddAllItemListBox($"ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше 3");
                        answerResult.DesribError = "ОШИБКА ЧТЕНИЯ -Длина считанного массива меньше 3";
                        return answerResult;
                    }
                    // The length byte is taken from index 2, as in sendMessageAndReciveAnswerXX.
                    int len1 = answerResult0[2];

                    if (len1 == lenReadAnswer - 2) {
                        string ss1 = BasicClass.massivByteToString(answerResult0);
                        metodaddItemListBox($"Rx= {ss1}");
                        metodaddAllItemListBox($"Rx= {ss1}");
                        BasicClass.logger.Trace($"Rx= {ss1}");
                        liastAddResult(sendMessage.describCommand, ss1, sendMessage.typeAtribOrMetod);
                        answerResult = AnswerResult.createAnswerResult(answerResult0, sendMessage);
                        return answerResult;
                    }

                    if (answerResult0[2] > lenReadAnswer - 2) {
                        dtDelta = 0;
                        dtStart = System.DateTime.Now.Ticks;
                        // This progress line goes only to the short list, not to
                        // metodaddAllItemListBox.
                        metodaddItemListBox("дочитывание массива байтов в случае необходимости");

                        while (dtDelta < timeOut2) {
                            Thread.Sleep(50);
                            lenReadAnswer1 = cPort.BytesToRead;
                            // Completion is counted against len1 rather than len1 + 2. With len1 =
                            // 30 and 20 bytes read, the loop stops once 10 bytes are queued, where
                            // sendMessageAndReciveAnswerXX waits for 12. The re-read below then
                            // takes whatever is queued at that moment.
                            if (lenReadAnswer + lenReadAnswer1 >= len1) break;
                            dtDelta = (DateTime.Now.Ticks - dtStart) / 10000; // в милисекундах
                        }
                        if (lenReadAnswer + lenReadAnswer1 < len1) {
                            metodaddItemListBox($"ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше заданной");
                            metodaddAllItemListBox($"ОШИБКА ЧТЕНИЯ - Длина считанного массива меньше заданной");
                            answerResult.DesribError = "ОШИБКА ЧТЕНИЯ -Длина считанного массива меньше заданной";
                            return answerResult;
                        }
                        if (lenReadAnswer1 > 0) {
                            lenReadAnswer1 = cPort.BytesToRead;
                            byte[] aRead1 = new byte[lenReadAnswer1];
                            cPort.Read(aRead1, 0, lenReadAnswer1);
                            byte[] answer1 = joinMassiv(answerResult0, aRead1);
                            string ss1 = BasicClass.massivByteToString(answer1);
                            metodaddItemListBox($"Rx= {ss1}");
                            metodaddAllItemListBox($"Rx= {ss1}");
                            liastAddResult(sendMessage.describCommand, ss1, sendMessage.typeAtribOrMetod);
                            answerResult = AnswerResult.createAnswerResult(answer1, sendMessage);
                            return answerResult;
                        }

                    }

                    // Reached when the frame holds more bytes than its length byte states, or when
                    // the second wait saw no new bytes.
                    answerResult.DesribError = "ОШИБКА ЧТЕНИЯ -Длина считанного массива не равна заданной lenAnswer = " + len1.ToString() + "  q = " + lenReadAnswer.ToString();
                    return answerResult;
                }
                metodaddItemListBox($"Коммуникационный порт не открыт");
                metodaddAllItemListBox($"Коммуникационный порт не открыт");
                answerResult.DesribError = "Коммуникационный порт не открыт";
                BasicClass.logger.Info($"Коммуникационный порт не открыт  {cPort.PortName}");
                cPort.Close();
                cPort.Dispose();
                return answerResult;

            }
            catch (System.SystemException ex) {
                metodaddItemListBox($"ОШИБКА ДЕКОДИРОВАНИЯ {ex.Message} {ex.Source} {ex.StackTrace.ToString()}");
                metodaddAllItemListBox($"ОШИБКА ДЕКОДИРОВАНИЯ {ex.Message} {ex.Source} {ex.StackTrace.ToString()}");
                answerResult.DesribError = $"ОШИБКА ЧТЕНИЯ ДАННЫХ {ex.Message} {ex.Source} {ex.StackTrace.ToString()}";
                BasicClass.logger.Error($"{ex.Message} {ex.Source} {ex.StackTrace.ToString()}");
                cPort.Dispose();
                return answerResult;
            }
        }
        /// <summary>
        /// Sends prepared commands in list order and returns one result per request, with block
        /// continuations following the request that started them. A SystemException is logged and
        /// rethrown, so the task from executeFlowCmmandAsync faults instead of returning partial
        /// results.
        /// </summary>
        public List<AnswerResult> executeFlowCmmand(List<Command> listCommand)
        {
            List<AnswerResult> listAnswerResult = new List<AnswerResult>();
            int commandCount = listCommand.Count;
            try
            {
                int numCommnad = 1;
                foreach (Command mCommand in listCommand)
                {
                    if (commandCount > 0)
                    {
                        if (CircularProgress != null)
                        {
                            // Progress shows the 1-based number of the command about to be sent:
                            // the third of five reports (3, 5).
                            CircularProgress(numCommnad, commandCount);
                        }
                    }
                    numCommnad++;
                    // Only three-part descriptors of the form class,name,attribute can start a
                    // block sequence; other descriptors such as "SNRM" go to the else branch.
                    if (mCommand.describCommand.Split(',').Length == 3)
                    {
                        if (signBlockAnswerFlowCommand(mCommand))
                        {

                            // The first send of a three-part command does not advance the frame
                            // byte here; only continuation requests and the commands in the else
                            // branch do.
                            AnswerResult answerResult = sendMessageAndReciveAnswer(mCommand);
                            listAnswerResult.Add(answerResult);

                            // The descriptor of the first request is kept so that each
                            // continuation result can be tagged with it.
                            string addressGetRec = answerResult.WtriteCommand.describCommand;
                            // A non-empty return is the next block number as hex text; the loop
                            // continues until analisBlockAnswer finds no block marker or fails.
                            string nextBlock = analisBlockAnswer(answerResult.ReadAnswer);
                            while (!string.IsNullOrEmpty(nextBlock))
                            {
                                List<stCommand> lCst = new List<stCommand>();

                                stCommand st = stCommand.createStCommand(nextBlock, 1);
                                lCst.Add(st);
                                // The confirmation request is built from the current
                                // lastByteTypeFrame, and nextInformByte runs before sending, so
                                // the following request uses the next value.
                                List<Command> lComand = createCommnadHDLC.createCommandForConfirmationBlock(lCst, this.adrClient, this.adrServer, BasicClass.lastByteTypeFrame);
                                BasicClass.nextInformByte();
                                answerResult = sendMessageAndReciveAnswer(lComand[0]);
                                // The continuation result's descriptor becomes the first request's
                                // descriptor, then "$", then its own descriptor, which links every
                                // block to the read that started it.
                                answerResult.WtriteCommand.describCommand = $"{addressGetRec}${answerResult.WtriteCommand.describCommand}";
                                listAnswerResult.Add(answerResult);
                                nextBlock = analisBlockAnswer(answerResult.ReadAnswer);
                                BasicClass.logger.Info($"nextBlock= {nextBlock}");
                            }

                        }
                        else
                        {
                            AnswerResult answerResult = sendMessageAndReciveAnswer(mCommand);
                            listAnswerResult.Add(answerResult);
                        }
                    }
                    else
                    {
                        AnswerResult answerResult = sendMessageAndReciveAnswer(mCommand);
                        // After any other command except SNRM and DISCONECT the frame byte is
                        // advanced; these two leave it unchanged.
                        if (mCommand.describCommand != "SNRM"&& mCommand.describCommand != "DISCONECT")
                        {
                            BasicClass.nextInformByte();
                        }
                        listAnswerResult.Add(answerResult);
                    }
                }
                byte lb = BasicClass.lastByteTypeFrame;
                return listAnswerResult;
            }
            catch (System.SystemException ex)
            {
                BasicClass.logger.Error($"executeFlowCmmandse    {ex.Message}{ex.Source}{ex.StackTrace.ToString()}");
                throw;
            }
        }

        /// <summary>
        /// Parses text descriptors first, then builds each request, sends it, and follows block
        /// answers. Cancellation is checked before each descriptor in both passes and after each
        /// continuation block; no try/catch is present, so parsing and conversion exceptions reach
        /// the caller.
        /// </summary>
        public List<AnswerResult> executeFlowCmmandProfil(List<string> listStringCommand, CancellationToken token)
        {
            List<AnswerResult> listAnswerResult = new List<AnswerResult>();
            List<stCommand> lstCommand = new List<stCommand>();
            foreach (string s1 in listStringCommand)
            {
                // Cancellation during parsing returns an empty list, because nothing has been sent
                // yet.
                if (token.IsCancellationRequested)
                {
                    lstCommand.Clear();
                    return listAnswerResult;
                }
                stCommand mCommand = null;
                // One part, "class,name,attribute", gives a plain attribute read. Three parts with
                // "01" or "02" in the middle give a selective read, with the third part stored as
                // structSelectiveRead. Two parts give typeCommand 0, built from the first part
                // only. Three parts with any other middle value leave mCommand null, and null is
                // added.
                string[] ss = s1.Split('$');
                if (ss.Length == 1)
                {
                    mCommand = stCommand.createStCommand(ss[0], 1);
                };
                if (ss.Length == 3)
                {
                    if (ss[1] == "02")
                    {
                        mCommand = stCommand.createStCommand(ss[0], 1);
                        mCommand.typeSelectiveAccess = ss[1];
                        mCommand.structSelectiveRead = ss[2];
                    }
                    if (ss[1] == "01")
                    {
                        mCommand = stCommand.createStCommand(ss[0], 1);
                        mCommand.typeSelectiveAccess = ss[1];
                        mCommand.structSelectiveRead = ss[2];
                    }
                }
                if (ss.Length == 2)
                {
                    mCommand = stCommand.createStCommand(ss[0], 0);
                };
                lstCommand.Add(mCommand);
            }

            foreach (stCommand skommandStruct in lstCommand)
            {
                // Cancellation between descriptors returns the answers gathered so far;
                // cancellation inside a block sequence below clears them instead.
                if (token.IsCancellationRequested)
                {
                    lstCommand.Clear();
                    return listAnswerResult;
                }
                // For "07,01.00.99.01.00.255,02", Convert.ToInt32("07") gives class 7, the middle
                // part is the logical name and "02" gives attribute 2. A plain read with fewer
                // than three parts throws on the index access.
                string[] sCommand = skommandStruct.sCommand.Split(',');
                string requestCommand = "";

                // At most one builder matches each descriptor, and each builds from the current
                // lastByteTypeFrame and then advances it. With typeCommand 1 and any other
                // selective type, requestCommand stays empty and the frame byte is not advanced.
                if (skommandStruct.typeSelectiveAccess == "00" && skommandStruct.typeCommand == 1)
                {
                    requestCommand = createCommnadHDLC.getNormalRequest(this.adrClient, this.adrServer, BasicClass.lastByteTypeFrame, System.Convert.ToInt32(sCommand[0]), sCommand[1], System.Convert.ToInt32(sCommand[2]), 1);
                    BasicClass.nextInformByte();
                }
                if (skommandStruct.typeSelectiveAccess == "02" && skommandStruct.typeCommand == 1)
                {
                    requestCommand = createCommnadHDLC.getNormalRequestSelectiveAccess(this.adrClient, this.adrServer, BasicClass.lastByteTypeFrame, System.Convert.ToInt32(sCommand[0]), sCommand[1], System.Convert.ToInt32(sCommand[2]), 1, skommandStruct.structSelectiveRead);
                    BasicClass.nextInformByte();
                }

                if (skommandStruct.typeSelectiveAccess == "01" && skommandStruct.typeCommand == 1)
                {
                    requestCommand = createCommnadHDLC.getNormalRequestSelectiveAccessDateTime(this.adrClient, this.adrServer, BasicClass.lastByteTypeFrame, System.Convert.ToInt32(sCommand[0]), sCommand[1], System.Convert.ToInt32(sCommand[2]), 1, skommandStruct.structSelectiveRead);
                    BasicClass.nextInformByte();
                }
                if (skommandStruct.typeCommand == 0)
                {
                    // A method call is built from the whole descriptor and matodParameters rather
                    // than from the split parts.
                    requestCommand = createCommnadHDLC.getNormaltMeodParameters(this.adrClient, this.adrServer, BasicClass.lastByteTypeFrame, skommandStruct.sCommand,1, skommandStruct.matodParameters);
                    BasicClass.nextInformByte();
                }
                // The descriptor becomes describCommand, which liastAddResult later checks; only
                // "AARQ" there leads to further action.
                Command command = Command.createCommand(requestCommand, skommandStruct.sCommand, 1);
                if (sCommand.Length == 3)
                {
                    // basisBlockResponse uses a different set of block kinds from
                    // signBlockAnswerFlowCommand, which executeFlowCmmand uses.
                    if (basisBlockResponse(skommandStruct.sCommand))
                    {
                        AnswerResult answerResult = sendMessageAndReciveAnswer(command);
                        listAnswerResult.Add(answerResult);

                        string addressGetRec = answerResult.WtriteCommand.describCommand;
                        string nextBlock = analisBlockAnswer(answerResult.ReadAnswer);
                        // progres grows by 2 per continuation block and is capped at maxRecord:
                        // with maxRecord 10, six blocks give 12, which is shown as (10, 10).
                        int progres = 0;
                        while (!string.IsNullOrEmpty(nextBlock))
                        {
                            List<stCommand> lCst = new List<stCommand>();
                            stCommand st = stCommand.createStCommand(nextBlock, 1);
                            lCst.Add(st);
                            byte _lastByteTypeFrame = (byte)BasicClass.lastByteTypeFrame;
                            byte _currentHightFramNumber = (byte)BasicClass.lastByteTypeFrame;
                            List<Command> lComand = createCommnadHDLC.createCommandForConfirmationBlock(lCst,this.adrClient,this.adrServer, BasicClass.lastByteTypeFrame);
                            BasicClass.nextInformByte();
                            answerResult = sendMessageAndReciveAnswer(lComand[0]);
                            answerResult.WtriteCommand.describCommand = $"{addressGetRec}${answerResult.WtriteCommand.describCommand}";
                            listAnswerResult.Add(answerResult);
                            // Cancellation after a continuation clears every answer, including
                            // those of earlier descriptors, and resets the display to (0, 1)
                            // before returning the emptied list.
                            if (token.IsCancellationRequested)
                            {
                                lstCommand.Clear();
                                listAnswerResult.Clear();
                                if (CircularProgress != null)
                                {
                                    CircularProgress(0, 1);
                                }
                                return listAnswerResult;
                            }
                            nextBlock = analisBlockAnswer(answerResult.ReadAnswer);
                            progres = progres + 2;
                            // When a preceding write found no blocks, maxRecord is 0 and no block
                            // progress is reported here.
                            if (this.maxRecord > 0)
                            {
                                if (CircularProgress != null)
                                {
                                    int pDelte = 0;
                                    pDelte = progres;
                                    if (progres > maxRecord)
                                    {
                                        pDelte = maxRecord;
                                    }
                                    CircularProgress(pDelte, maxRecord);
                                }
                            }
                        }
                    }
                    else
                    {
                        AnswerResult answerResult = sendMessageAndReciveAnswer(command);
                        listAnswerResult.Add(answerResult);
                    }
                }
                else
                {
                    AnswerResult answerResult = sendMessageAndReciveAnswer(command);
                    listAnswerResult.Add(answerResult);
                }
            }
            return listAnswerResult;
        }
        /// <summary>
        /// Static, so one lock object is shared by every ClassTasks instance.
        /// </summary>
        private static object Locker = new object();
        /// <summary>
        /// Writes the hex strings in listStringCommand to the attribute named by OBIS
        /// ("class,name,attribute"), grouped into blocks sent one after another. A SystemException
        /// is logged and the answers gathered so far are returned, so callers see no exception.
        /// </summary>
        private List<AnswerResult> executeFlowWritteBlock (List<string> listStringCommand, string OBIS)
        {
            List < AnswerResult > listAnswerResult = new List<AnswerResult>();
            // An empty list sends nothing and leaves maxRecord unchanged.
            if (listStringCommand.Count < 1)
            {
                return listAnswerResult;
            }
            try
            {
                // "11,00.00.11.00.00.255,02" gives class 11, the logical name and attribute 2; a
                // descriptor with fewer than three parts throws into the catch below.
                string[] s1 = OBIS.Split(',');
                int class_id = Convert.ToInt32(s1[0]);
                string logicalName = s1[1];
                int attribute_id = Convert.ToInt32(s1[2]);

                int maxLenghZap = 80;
                int totalNumberOfCommand = listStringCommand.Count;
                // Sizing uses only the first item: 20 hex chars is 10 bytes, so 80 / 10 gives 8
                // items per block. An empty or one-character first item, or one longer than 80
                // bytes, makes a divisor zero, and the DivideByZeroException ends in the catch
                // with an empty list.
                int firstZapros = listStringCommand[0].Length / 2;
                int lengZapros = maxLenghZap / firstZapros;
                // The same per-block count is passed to listBlockCommand, while numberBlock is
                // passed to the request builder as the total number of blocks.
                int nBlockTotal = maxLenghZap / firstZapros;
                int numberBlock = listStringCommand.Count / lengZapros;
                // A leftover partial block counts as one more block: 5 items at 8 per block give 1.
                if (listStringCommand.Count % lengZapros > 0)
                {
                    numberBlock++;
                }
                List<ClassBlockCommand> blckStrCom = new List<ClassBlockCommand>();
                List<ClassBlockCommand> blckStrCom10 = new List<ClassBlockCommand>();
                // For class 20 attribute 9, items first pass through listCommandFor20_09 and
                // listBlockCommand receives an extra -1; other targets are grouped as given.
                if (class_id == 20 && attribute_id == 9)
                {
                    blckStrCom10 = ClassBasicFunction.listBlockStringCommand(ClassBasicFunction.listBlockCommand(ClassBasicFunction.listCommandFor20_09(listStringCommand), nBlockTotal, -1));
                }
                else
                {
                    blckStrCom10 = ClassBasicFunction.listBlockStringCommand(ClassBasicFunction.listBlockCommand(listStringCommand, nBlockTotal));
                }

                // maxRecord becomes the block count, or 0 when the grouping returns null or
                // nothing; this also changes the progress scale used later by
                // executeFlowCmmandProfil.
                this.maxRecord = 0;
                if (blckStrCom10 != null)
                {
                    if (blckStrCom10.Count > 0)
                    {
                        this.maxRecord = blckStrCom10.Count;
                    }
                }


                int iprogres = 1;
                foreach (ClassBlockCommand lbC in blckStrCom10)
                {
                    if (this.maxRecord > 0)
                    {
                        if (CircularProgress != null)
                        {
                            // Progress is reported before each block is sent: with three blocks,
                            // (1,3), (2,3) and (3,3).
                            CircularProgress(iprogres, this.maxRecord);
                        }
                    }
                    iprogres++;
                    int numblock = 1;
                    string s2 = string.Empty;
                    string commnadsend = string.Empty;
                    Command command=null;
                    int identPasPassiv = 0;
                    // For class 20 attribute 9, the first block passes the full list count and
                    // later blocks pass lbC.numberCommand, each with the full list. For other
                    // targets, both branches pass totalNumberOfCommand and identPasPassiv 0, so
                    // their requests are built the same way.
                    if (lbC.numberBlock == 1)
                    {
                        if (class_id == 20 && attribute_id == 9)
                        {
                            string ss = (createCommnadHDLC.setRequestWithBlockTransfer(adrClient, adrServer, BasicClass.lastByteTypeFrame, class_id, logicalName, attribute_id, 1, lbC.listString, lbC.numberBlock, listStringCommand.Count, lbC.identPassivDayRasp, numberBlock, listStringCommand));
                            // The request is built from the current lastByteTypeFrame, which is
                            // then advanced for the next block.
                            BasicClass.nextInformByte();
                            // numblock is never changed, so every block gets the descriptor OBIS +
                            // "$1", for example "11,00.00.11.00.00.255,02$1".
                            commnadsend = OBIS + "$" + numblock.ToString();
                            command = Command.createCommand(ss, commnadsend, 1);
                        }
                        else
                        {
                            string ss = (createCommnadHDLC.setRequestWithBlockTransfer(adrClient, adrServer, BasicClass.lastByteTypeFrame, class_id, logicalName, attribute_id, 1, lbC.listString, lbC.numberBlock, totalNumberOfCommand, identPasPassiv, numberBlock));
                            BasicClass.nextInformByte();
                            commnadsend = OBIS + "$" + numblock.ToString();
                            command = Command.createCommand(ss, commnadsend, 1);
                        }
                    }
                    if (lbC.numberBlock > 1)
                    {
                        if (class_id == 20 && attribute_id == 9)
                        {
                            string ss = (createCommnadHDLC.setRequestWithBlockTransfer(adrClient, adrServer, BasicClass.lastByteTypeFrame, class_id, logicalName, attribute_id, 1, lbC.listString, lbC.numberBlock, lbC.numberCommand, lbC.identPassivDayRasp, numberBlock, listStringCommand));
                            BasicClass.nextInformByte();
                            commnadsend = OBIS + "$" + numblock.ToString();
                            command = Command.createCommand(ss, commnadsend, 1);
                        }
                        else
                        {
                            string ss = (createCommnadHDLC.setRequestWithBlockTransfer(adrClient, adrServer, BasicClass.lastByteTypeFrame, class_id, logicalName, attribute_id, 1, lbC.listString, lbC.numberBlock, totalNumberOfCommand, identPasPassiv, numberBlock));
                            BasicClass.nextInformByte();
                            commnadsend = OBIS + "$" + numblock.ToString();
                            command = Command.createCommand(ss, commnadsend, 1);
                        }
                    }

                    // Each answer is appended whatever its DesribError; a failed block does not
                    // stop the later blocks.
                    AnswerResult answerResult = sendMessageAndReciveAnswer(command);
                    listAnswerResult.Add(answerResult);


                }
                return listAnswerResult;
            }
            catch (System.SystemException ex)
            {
                // The exception is only logged; the list returned holds the answers of the blocks
                // sent before it.
                BasicClass.logger.Error($"{ex.Message}{ex.Source}{ex.StackTrace.ToString()}");

                return listAnswerResult;
            }
        }
        /// <summary>
        /// Same block write as executeFlowWritteBlock.
        /// </summary>
        private List<AnswerResult> executeFlowWritteBlockIndication(List<string> listStringCommand, string OBIS)
        {
            
            // An empty list returns at once, with nothing sent and maxRecord unchanged.
            List<AnswerResult> listAnswerResult = new List<AnswerResult>();
            if (listStringCommand.Count < 1)
            {
                return listAnswerResult;
            }
            try
            {
                string[] s1 = OBIS.Split(',');
                int class_id = Convert.ToInt32(s1[0]);
                string logicalName = s1[1];
                int attribute_id = Convert.ToInt32(s1[2]);
                int size = 0;
                // Adds up the byte count of all items at two hex chars per byte: "0A0B" and "0C"
                // give 3.
                foreach (string s in listStringCommand)
                {
                    size = size + s.Length / 2;
                }


                int maxLenghZap = 80;
                int totalNumberOfCommand = listStringCommand.Count;
                // The first item sets the block size: 80 divided by its byte length, so a 10-byte
                // first item gives 8 items per block.
                int firstZapros = listStringCommand[0].Length / 2;
                int lengZapros = maxLenghZap / firstZapros;
                int nBlockTotal = maxLenghZap / firstZapros;
                int numberBlock = listStringCommand.Count / lengZapros;
                if (listStringCommand.Count % lengZapros > 0)
                {
                    numberBlock++;
                }
                List<ClassBlockCommand> blckStrCom = new List<ClassBlockCommand>();
                List<ClassBlockCommand> blckStrCom10 = new List<ClassBlockCommand>();
                // Class 20 attribute 9 items are reshaped by listCommandFor20_09 before grouping,
                // the same as in executeFlowWritteBlock.
                if(class_id == 20 && attribute_id == 9)
                {
                    blckStrCom10 = ClassBasicFunction.listBlockStringCommand(ClassBasicFunction.listBlockCommand(ClassBasicFunction.listCommandFor20_09(listStringCommand), nBlockTotal,-1));
                }
                else
                {
                    blckStrCom10 = ClassBasicFunction.listBlockStringCommand(ClassBasicFunction.listBlockCommand(listStringCommand, nBlockTotal));
                }
                
                // The block count replaces maxRecord for progress here and in any later profile
                // read on this instance.
                this.maxRecord = 0;
                if (blckStrCom10!=null)
                {
                    if(blckStrCom10.Count > 0)
                    {
                        this.maxRecord = blckStrCom10.Count;
                    }
                }


                int iprogres = 1;
                foreach (ClassBlockCommand lbC in blckStrCom10)
                {
                    if (this.maxRecord > 0)
                    {
                        if (CircularProgress != null)
                        {
                            CircularProgress(iprogres, this.maxRecord);
                        }
                    }
                    iprogres++;
                    int numblock = 1;
                    string s2 = string.Empty;
                    string commnadsend = string.Empty;
                    Command command = null;
                    int identPasPassiv = 0;
                    if (lbC.numberBlock == 1)
                    {
                        if (class_id == 20 && attribute_id == 9)
                        {
                            // The first block of a class 20 attribute 9 write passes the full list
                            // count; later blocks pass lbC.numberCommand.
                            string ss = (createCommnadHDLC.setRequestWithBlockTransfer(adrClient, adrServer, BasicClass.lastByteTypeFrame, class_id, logicalName, attribute_id, 1, lbC.listString, lbC.numberBlock, listStringCommand.Count, lbC.identPassivDayRasp, numberBlock, listStringCommand));
                            BasicClass.nextInformByte();
                            commnadsend = OBIS + "$" + numblock.ToString();
                            command = Command.createCommand(ss, commnadsend, 1);
                        }
                        else
                        {
                            string ss = (createCommnadHDLC.setRequestWithBlockTransfer(adrClient, adrServer, BasicClass.lastByteTypeFrame, class_id, logicalName, attribute_id, 1, lbC.listString, lbC.numberBlock, totalNumberOfCommand, identPasPassiv, numberBlock));
                            BasicClass.nextInformByte();
                            commnadsend = OBIS + "$" + numblock.ToString();
                            command = Command.createCommand(ss, commnadsend, 1);
                        }
                    }
                    if (lbC.numberBlock > 1)
                    {
                        if (class_id == 20 && attribute_id == 9)
                        {
                            string ss = (createCommnadHDLC.setRequestWithBlockTransfer(adrClient, adrServer, BasicClass.lastByteTypeFrame, class_id, logicalName, attribute_id, 1, lbC.listString, lbC.numberBlock, lbC.numberCommand, lbC.identPassivDayRasp, numberBlock, listStringCommand));
                            BasicClass.nextInformByte();
                            commnadsend = OBIS + "$" + numblock.ToString();
                            command = Command.createCommand(ss, commnadsend, 1);
                        }
                        else
                        {
                            string ss = (createCommnadHDLC.setRequestWithBlockTransfer(adrClient, adrServer, BasicClass.lastByteTypeFrame, class_id, logicalName, attribute_id, 1, lbC.listString, lbC.numberBlock, totalNumberOfCommand, identPasPassiv, numberBlock));
                            BasicClass.nextInformByte();
                            commnadsend = OBIS + "$" + numblock.ToString();
                            command = Command.createCommand(ss, commnadsend, 1);
                        }
                    }

                    // Each block's answer is appended in send order, whether or not it reports an
                    // error.
                    AnswerResult answerResult = sendMessageAndReciveAnswer(command);
                    listAnswerResult.Add(answerResult);


                }
                return listAnswerResult;
            }
            catch (System.SystemException ex)
            {
                // A SystemException is only logged, and the blocks already answered are returned.
                BasicClass.logger.Error($"{ex.Message}{ex.Source}{ex.StackTrace.ToString()}");

                return listAnswerResult;
            }
        }
        /// <summary>
        /// Each wrapper runs its synchronous method on a thread-pool thread, so CircularProgress
        /// and both list delegates are invoked from that thread and not from the caller's.
        /// </summary>
        public Task<List<AnswerResult>> executeFlowWritteBlockIndicationAsync(List<string> listStringCommand, string OBIS)
        {
            return Task.Run( ()=>executeFlowWritteBlockIndication(listStringCommand, OBIS));
        }
        public Task<List<AnswerResult>> executeFlowWritteBlockAsync(List<string> listStringCommand, string OBIS)
        {
            return Task.Run(() => executeFlowWritteBlock(listStringCommand, OBIS));
        }
        /// <summary>
        /// No token is passed to Task.Run, so even a token cancelled in advance starts the method,
        /// which then returns at its first cancellation check.
        /// </summary>
        public Task<List<AnswerResult>> executeFlowCmmandProfilAsync(List<string> listStringCommand, CancellationToken token)
        {
            return Task.Run(() => executeFlowCmmandProfil(listStringCommand, token));
        }
        /// <summary>
        /// Because executeFlowCmmand rethrows, this task faults on a SystemException, while the
        /// write wrappers complete with partial lists.
        /// </summary>
        public Task<List<AnswerResult>> executeFlowCmmandAsync(List<Command> listCommand)
        {
            return Task.Run(() => executeFlowCmmand(listCommand));
        }
        /// <summary>
        /// Concatenates the two arrays in order: {1,2} and {3} give {1,2,3}.
        /// </summary>
        private byte[] joinMassiv(byte[] mb, byte[] mb1) {
            byte[] ms = new byte[mb.Length + mb1.Length];
            for (int i = 0; i < mb.Length; i++) {
                ms[i] = mb[i];
            }
            for (int i = 0; i < mb1.Length; i++) {
                ms[i + mb.Length] = mb1[i];
            }
            return ms;
        }
        /// <summary>
        /// Only type-1 answers to "AARQ" have an effect, through analysisConnect; an empty
        /// descriptor returns at once, and exceptions raised there are logged instead of reaching
        /// the exchange method.
        /// </summary>
        private void liastAddResult(string describCommand, string answer1, int typeRequest) {
            if (describCommand == string.Empty) return;
            try {
                if (typeRequest == 1) {
                    if (describCommand == "AARQ") {
                        analysisConnect(answer1);
                        return;
                    }
                    if (describCommand == "SupportConnection") {
                        return;
                    }
                    if (describCommand.Split(',').Length == 3) {
                        return;
                    }
                }
            }
            catch (System.SystemException ex) 
            {
                metodaddItemListBox($"ERROR {describCommand} {ex.Message} {ex.Source} {ex.StackTrace.ToString()}");
                metodaddAllItemListBox($"ERROR {describCommand} {ex.Message} {ex.Source} {ex.StackTrace.ToString()}");
                BasicClass.logger.Error($"ERROR {describCommand} {ex.Message} {ex.Source} {ex.StackTrace.ToString()}");
            }
        }
        /// <summary>
        /// Returns 0 only when the first two bytes from analysisAARE are both zero; in that case it
        /// sets the connected flag and resets lastByteTypeFrame to 0x10, so later requests are
        /// built from that value. Any other result returns 1, and a first byte of zero with a
        /// non-zero second byte logs nothing. liastAddResult ignores the return value.
        /// </summary>
        private int analysisConnect(string AARE) {
            byte[] ra = BasicClass.analysisAARE(AARE);
            if (ra[0] == 0xFF) {
                metodaddItemListBox($"Invalid response format");
                metodaddAllItemListBox($"Invalid response format");
                return 1;
            }
            if (ra[0] == 0x00 && ra[1] == 0x00) {
                BasicClass.DlamsCosemConnect = true;
                BasicClass.lastByteTypeFrame = 0x10;
                return 0;
            }
            if (ra[0] != 0) {
                metodaddItemListBox($"NOT CONNECT. Error code " + ra[1].ToString());
                metodaddAllItemListBox($"NOT CONNECT. Error code " + ra[1].ToString());
                BasicClass.logger.Info($"NOT CONNECT. Error code " + ra[1].ToString());
                return 1;
            }
            return 1;
        }
        /// <summary>
        /// Turns the answer into hex text without spaces and returns the 8 characters that follow 8
        /// characters after the block marker. A marker at index 40 yields characters 48 to 55. An
        /// empty return ends the caller's block loop.
        /// </summary>
        private string analisBlockAnswer(byte[] answerResult) {
            string nextBlock = string.Empty;
            string ssReadAnswer = BasicClass.massivByteToString(answerResult);
            ssReadAnswer = ssReadAnswer.Replace(" ", "");
            try
            {
                // IndexOf gives -1 when the marker is absent and 0 when it is at the start; both
                // count as no block answer.
                if (ssReadAnswer.IndexOf("E6E700") <= 0) return string.Empty;
                int nEndBlocl = -1;
                nEndBlocl = ssReadAnswer.IndexOf(BasicClass.signBlockAnswer);
                if (nEndBlocl <= 0)
                {
                    // Without a block marker, the text is handed to signBlockRead before the empty
                    // string ends the sequence.
                    BasicClass.signBlockRead(ssReadAnswer);
                    return string.Empty;
                }
                // Text too short for the substring throws, and the catch turns this into an empty
                // string, which also ends the sequence.
                return ssReadAnswer.Substring(nEndBlocl + 8, 8);
            }
            catch { return string.Empty; }
        }
        /// <summary>
        /// Same test as analisBlockAnswer, but without the signBlockRead call; the endBlockAnswer
        /// list and the signEndBlockAnswer position are not used in the result.
        /// </summary>
        private string analisBlockAnswerNew(byte[] answerResult)
        {
            string nextBlock = string.Empty;
            string ssReadAnswer = BasicClass.massivByteToString(answerResult);
            List<string> endBlockAnswer = new List<string>();
            endBlockAnswer.Add("C402C1");
            endBlockAnswer.Add("C402C1");
            ssReadAnswer = ssReadAnswer.Replace(" ", "");
            try
            {
                if (ssReadAnswer.IndexOf("E6E700") <= 0) return string.Empty;
                int nEndBlocl = -1;
                nEndBlocl = ssReadAnswer.IndexOf(BasicClass.signBlockAnswer);
                if (nEndBlocl <= 0)
                {
                    int nEndBlocl1  = ssReadAnswer.IndexOf(BasicClass.signEndBlockAnswer);
                    return string.Empty;
                }
                return ssReadAnswer.Substring(nEndBlocl + 8, 8);
            }
            catch { return string.Empty; }
        }
        /// <summary>
        /// Returns true for class 11 with attribute 02, for class 07 with attribute 02 or 03, and
        /// for the listed strings. Of those strings, only the class 15 ones are not already
        /// accepted by the general checks above.
        /// </summary>
        private bool basisBlockResponse(string sCommand)
        {
            if (sCommand.Split(',').Length == 3)
            {
                if ((sCommand.Split(',')[0] == "11") && (sCommand.Split(',')[2] == "02"))
                {
                    return true;
                }
                if((sCommand.Split(',')[0] == "07") )
                {
                    if (sCommand.Split(',')[2] == "03")
                    {
                        return true;
                    }
                    if ((sCommand.Split(',')[2] == "02") )
                    {
                        return true;
                    }
                }
            }
            if (sCommand == "07,01.00.99.02.00.255,02")
            {
                return true;
            }
            if (sCommand == "07,01.00.99.03.00.255,02")
            {
                return true;
            }
            if (sCommand == "07,01.00.98.02.00.255,02")
            {
                return true;
            }

            if (sCommand == "07,01.00.98.01.00.255,02")
            {
                return true;
            }
            if (sCommand == "07,01.00.98.01.00.255,03")
            {
                return true;
            }

            if (sCommand == "07,00.00.99.98.00.255,02")
            {
                return true;
            }
            if (sCommand == "07,00.00.99.98.01.255,02")
            {
                return true;
            }
            if (sCommand == "07,00.00.99.98.02.255,02")
            {
                return true;
            }
            if (sCommand == "07,00.00.99.98.03.255,02")
            {
                return true;
            }
            if (sCommand == "07,00.00.99.98.04.255,02")
            {
                return true;
            }
            if (sCommand == "07,00.00.99.98.05.255,02")
            {
                return true;
            }
            if (sCommand == "07,00.00.99.98.06.255,02")
            {
                return true;
            }
            if (sCommand == "07,00.00.99.98.07.255,02")
            {
                return true;
            }
            if (sCommand == "07,00.00.99.98.08.255,02")
            {
                return true;
            }
            if (sCommand == "07,00.00.99.98.09.255,02")
            {
                return true;
            }
            if (sCommand == "07,00.00.99.98.10.255,02")
            {
                return true;
            }
            if (sCommand == "07,01.00.94.07.6.255,02")
            {
                return true;
            }

            if (sCommand == "07,01.00.99.01.00.255,02")
            {
                return true;
            }
            if (sCommand == "07,01.00.98.02.00.255,02")
            {
                return true;
            }
            if (sCommand == "07,01.00.98.01.00.255,02")
            {
                return true;
            }
            if (sCommand == "15,00.00.40.00.00.255,02")
            {
                return true;
            }
            if (sCommand == "15,00.00.40.00.01.255,02")
            {
                return true;
            }
            if (sCommand == "15,00.00.40.00.02.255,02")
            {
                return true;
            }
            if (sCommand == "07,00.00.99.98.00.255,02")
            {
                return true;
            }
            if (sCommand == "07,00.00.99.98.00.255,03")
            {
                return true;
            }
            if (sCommand == "11,00.00.11.00.00.255,02")
            {
                return true;
            }
            if (sCommand == "15,00.00.40.00.00.255,02")
            {
                return true;
            }



            return false;
        }
        /// <summary>
        /// Removes spaces from both strings, requires equal lengths, then tests the two characters
        /// starting 8 from the end: length 20 tests indices 12 and 13. Answers shorter than 8
        /// characters throw, and the catch returns the error text.
        /// </summary>
        private string analysisSupportConnection(string answer, string sCommand) {
            string stemp = string.Empty;
            answer = answer.Replace(" ", "");
            sCommand = sCommand.Replace(" ", "");
            try {
                if (answer.Length != sCommand.Length) return "ERROR length answer";
                stemp = string.Empty;
                if (answer.Substring(answer.Length - 8, 2) == "91") {
                    return "SupportConnection";
                }
                return "ERROR type answer";
            }
            catch (System.SystemException ex) {
                BasicClass.logger.Error($"ERROR {ex.Message}{ex.Source}{ex.StackTrace.ToString()}");
                return $"ERROR {ex.Message}{ex.Source}{ex.StackTrace.ToString()}"; ;
            }
        }
        /// <summary>
        /// Used by executeFlowCmmand: true for class 07 with attribute 02 or 03, class 11 with
        /// attribute 02, and class 20 with attribute 03, 04, 05, 07, 08 or 09; anything else is
        /// sent as a single request.
        /// </summary>
        private bool signBlockAnswerFlowCommand(Command command)
        {
            if( command.describCommand.Split(',').Length == 3)
            {
                if (command.describCommand.Split(',')[0] == "07" && command.describCommand.Split(',')[2] == "02")
                {
                    return true;
                }
                if (command.describCommand.Split(',')[0] == "07" && command.describCommand.Split(',')[2] == "03")
                {
                    return true;
                }
                if (command.describCommand.Split(',')[0] == "11" && command.describCommand.Split(',')[2] == "02")
                {
                    return true;
                }
                if (command.describCommand.Split(',')[0] == "20" && command.describCommand.Split(',')[2] == "03")
                {
                    return true;
                }
                if (command.describCommand.Split(',')[0] == "20" && command.describCommand.Split(',')[2] == "04")
                {
                    return true;
                }
                if (command.describCommand.Split(',')[0] == "20" && command.describCommand.Split(',')[2] == "05")
                {
                    return true;
                }
                if (command.describCommand.Split(',')[0] == "20" && command.describCommand.Split(',')[2] == "07")
                {
                    return true;
                }
                if (command.describCommand.Split(',')[0] == "20" && command.describCommand.Split(',')[2] == "08")
                {
                    return true;
                }
                if(command.describCommand.Split(',')[0] == "20" && command.describCommand.Split(',')[2] == "09")
                {
                    return true;
                }
                
            }
            return false;
        }
    }
}
