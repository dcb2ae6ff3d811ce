using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using ByteCountCallbacks;
using Delegates;
using Diagnostics;
using R2Protocols;
using Resources;
using SocketTransport;

namespace Serial.Client2
{
  internal partial class AuthPayload : IR2Protocol, IDisposable
  {
    private readonly AuthPayload.FrameProtocol frameProtocol;
    private string name;
    private readonly bool startTimeoutEnabled;
    private R2ProtocolHandler closedHandler;
    private ByteCountCallback sentByteCount;
    private ByteCountCallback receivedByteCount;
    private AuthPayload.ConnectionState state;
    private readonly Stopwatch startStopwatch;
    private bool detectFraming;

    /// <summary>
    /// Port settings default to 9600 baud, 8 data bits, no parity and one stop bit. Values are read
    /// from a nested JSON object and must be JSON strings: a JSON number parses to a boxed int, "as
    /// string" yields null, and the default is kept.
    /// </summary>
    public AuthPayload(string settings, string name, bool startTimeoutEnabled, bool detectFraming)
    {
      this.startStopwatch = new Stopwatch();
      this.frameProtocol = new AuthPayload.FrameProtocol(AuthPayload.Command.Data);
      this.startTimeoutEnabled = startTimeoutEnabled;
      this.name = name;
      this.state = AuthPayload.ConnectionState.Unknown;
      int baudRate = 9600;
      byte dataBits = 8;
      AuthPayload.Parity parity = AuthPayload.Parity.None;
      AuthPayload.StopBits stopBits = AuthPayload.StopBits.One;
      this.detectFraming = detectFraming;
      if (!string.IsNullOrEmpty(settings))
      {
        try
        {
          if (AuthPayload.JsonSerializer.Deserialize<object>(settings) is Dictionary<string, object> root
              && root.ContainsKey(ResourceDecoder.ReadStringAt(11714))
              && root[ResourceDecoder.ReadStringAt(11714)] is Dictionary<string, object> port)
          {
            if (!port.ContainsKey(ResourceDecoder.ReadStringAt(11726)) || !int.TryParse(port[ResourceDecoder.ReadStringAt(11726)] as string, out baudRate))
              baudRate = 9600;
            if (!port.ContainsKey(ResourceDecoder.ReadStringAt(11732)) || !byte.TryParse(port[ResourceDecoder.ReadStringAt(11732)] as string, out dataBits))
              dataBits = 8;
            // The cast throws for a non-string parity. The empty catch then leaves stop bits at
            // the default while baud rate and data bits keep what was already parsed.
            if (port.ContainsKey(ResourceDecoder.ReadStringAt(11740)) && (string) port[ResourceDecoder.ReadStringAt(11740)] == ResourceDecoder.ReadStringAt(11748))
              parity = AuthPayload.Parity.Even;
            else
              parity = AuthPayload.Parity.None;
            // An unrecognised stop-bits string falls back to one stop bit.
            if (port.ContainsKey(ResourceDecoder.ReadStringAt(11754)))
            {
              string stopBitsValue = port[ResourceDecoder.ReadStringAt(11754)] as string;
              if (stopBitsValue == ResourceDecoder.ReadStringAt(11760))
                stopBits = AuthPayload.StopBits.OnePointFive;
              else if (stopBitsValue == ResourceDecoder.ReadStringAt(11772))
                stopBits = AuthPayload.StopBits.Two;
              else
                stopBits = AuthPayload.StopBits.One;
            }
          }
        }
        catch
        {
        }
      }
      // This runs even for empty or unreadable settings, so the defaults reach the frame protocol.
      this.frameProtocol.ConfigurePort(baudRate, dataBits, parity, stopBits);
    }

    public override string ToString()
    {
      // A null name is replaced by an empty string and kept.
      if (this.name == null)
        this.name = "";
      return this.name;
    }

    /// <summary>
    /// Clears callbacks and state only; the connection and stopwatch are left alone.
    /// </summary>
    void IDisposable.Dispose()
    {
      this.closedHandler = null;
      this.sentByteCount = null;
      this.receivedByteCount = null;
      this.state = AuthPayload.ConnectionState.Unknown;
    }

    /// <summary>
    /// Closes the connection once 180000 ms have passed since the last Reset. The stopwatch is
    /// never started before Reset, so nothing times out until Reset has been called. The ref
    /// parameter is cleared so the caller drops the connection.
    /// </summary>
    void IR2Protocol.Check(ref SocketConnection connection)
    {
      if (connection == null || !this.startTimeoutEnabled)
        return;
      if (this.startStopwatch.ElapsedMilliseconds < 180000L)
        return;
      if (Logger2.Enabled)
        Logger2.Log(ResourceDecoder.ReadStringAt(11782) + 180000.ToString() + ResourceDecoder.ReadStringAt(9820), new object[] { this });
      try
      {
        connection.CloseConnection(true);
        connection.Dispose();
        connection = null;
      }
      catch
      {
      }
      // Outside the try, so the handler runs even when closing or disposing threw.
      this.closedHandler?.Invoke(this);
    }

    void IR2Protocol.ReceiveFrame(ref SocketConnection connection)
    {
      this.state = AuthPayload.ConnectionState.Unknown;
    }

    void IR2Protocol.ProcessClient(ref SocketConnection connection)
    {
      this.state = AuthPayload.ConnectionState.Unknown;
    }

    byte[] IR2Protocol.ReadData(ref SocketConnection connection)
    {
      if (connection == null)
        return null;
      byte[] data = null;
      try
      {
        if (this.state != AuthPayload.ConnectionState.Framed)
        {
          data = connection.Receive(10, false);
          if (this.receivedByteCount != null && data != null)
            this.receivedByteCount(this, data.Length);
        }
        else
        {
          this.frameProtocol.SetStream(connection);
          data = this.frameProtocol.ReadPayload();
          if (this.receivedByteCount != null && data != null)
            this.receivedByteCount(this, this.frameProtocol.GetBufferLength());
        }
      }
      catch (Exception ex)
      {
        if (Logger2.Enabled)
          Logger2.Log(ResourceDecoder.ReadStringAt(11880) + ex, new object[] { this });
        // After a failure the connection is closed, the caller's reference is cleared and the
        // frame protocol is detached before the handler is told.
        connection.CloseConnection(true);
        connection.Dispose();
        connection = null;
        this.frameProtocol.SetStream(null);
        this.closedHandler?.Invoke(this);
      }
      return data;
    }

    /// <summary>
    /// Restarts the start timeout and forces a configuration frame with the next framed send.
    /// </summary>
    void IR2Protocol.Reset()
    {
      if (this.startTimeoutEnabled)
        this.startStopwatch.Restart();
      this.frameProtocol.ClearDeadline();
    }

    void IR2Protocol.SubscribeReceivedByteCount(ByteCountCallback callback)
    {
      this.receivedByteCount = callback;
    }

    void IR2Protocol.SubscribeByteCount(ByteCountCallback callback)
    {
      this.sentByteCount = callback;
    }

    void IR2Protocol.AddFrameHandler(R2ProtocolHandler handler)
    {
      this.closedHandler = handler;
    }

    void IR2Protocol.SendData(ref SocketConnection connection, byte[] data)
    {
      try
      {
        if (Logger2.Enabled)
          Logger2.Log(ResourceDecoder.ReadStringAt(11926), new object[] { this, data.Length, BitConverter.ToString(data) });
        if (this.state == AuthPayload.ConnectionState.Unknown && data.Length >= 8 && this.detectFraming)
        {
          // If the first block of at least 8 bytes already begins with a valid frame header, the
          // client frames its own data and it is passed through unchanged. Otherwise this side
          // wraps data in frames. The choice is made once while the state is Unknown;
          // ReceiveFrame, ResetConnection and Dispose reset it. Shorter blocks, or detectFraming
          // off, leave the state Unknown and the data is sent raw.
          this.state = this.frameProtocol.HasCompleteFrame(data, 0, data.Length) ? AuthPayload.ConnectionState.PassThrough : AuthPayload.ConnectionState.Framed;
          if (Logger2.Enabled)
            Logger2.Log(ResourceDecoder.ReadStringAt(11976), new object[] { this, this.state });
        }
        if (this.state == AuthPayload.ConnectionState.Framed)
        {
          this.frameProtocol.SetStream(connection);
          this.frameProtocol.SendPayload(data, 0, data.Length);
          // The count is the number of bytes written, including any configuration frame sent with
          // the data.
          this.sentByteCount?.Invoke(this, this.frameProtocol.GetWritePosition());
        }
        else
        {
          connection.Send(data);
          this.sentByteCount?.Invoke(this, data.Length);
        }
      }
      catch (Exception ex)
      {
        if (Logger2.Enabled)
          Logger2.Log(ResourceDecoder.ReadStringAt(9880) + ex, new object[] { this });
        connection.CloseConnection(true);
        connection.Dispose();
        connection = null;
        this.frameProtocol.SetStream(null);
        this.closedHandler?.Invoke(this);
      }
    }

    private partial class FrameProtocol
    {
      private readonly AuthPayload.FrameProtocol.FrameBuffer buffer;
      private ushort sequence;
      private int lastConfiguration;
      private byte lastTimeoutCode;
      private byte lastRetries;
      private readonly SortedList<ushort, AuthPayload.FrameProtocol.PendingFrame> pendingFrames;
      private readonly byte[] configBuffer;
      private int timeout;
      private AuthPayload.FrameProtocol.BaudRate baudRate;
      private AuthPayload.FrameProtocol.DataBits dataBits;
      private AuthPayload.FrameProtocol.FlowControl flowControl;
      private AuthPayload.FrameProtocol.LineState lineState;
      private AuthPayload.FrameProtocol.FrameFlag frameFlag;
      private readonly AuthPayload.Command command;
      private int sessionId;
      private SocketConnection stream;
      private byte[] unread;

      public FrameProtocol(AuthPayload.Command command)
      {
        this.lastConfiguration = -1;
        this.pendingFrames = new SortedList<ushort, AuthPayload.FrameProtocol.PendingFrame>();
        this.configBuffer = new byte[50];
        this.timeout = 2000;
        this.command = command;
        this.SetSessionId(1);
        this.buffer = new AuthPayload.FrameProtocol.FrameBuffer(this);
      }

      public int GetSessionId() => this.sessionId;

      public void SetSessionId(int value)
      {
        this.sessionId = value;
      }

      public SocketConnection GetStream() => this.stream;

      public void SetStream(SocketConnection value)
      {
        this.stream = value;
      }

      public int GetBufferLength() => this.buffer.GetBufferLength();

      public int GetWritePosition() => this.buffer.GetWritePosition();

      public bool HasCompleteFrame(byte[] data, int offset, int count) => this.buffer.VerifyCrc(data, offset, count);

      public void SendPayload(byte[] data, int offset, int count)
      {
        if (Logger2.Enabled)
          Logger2.Log(ResourceDecoder.ReadStringAt(26828), new object[] { this, this.GetSessionId(), count, BitConverter.ToString(data, offset, count) });
        this.WriteFrame(this.baudRate, this.dataBits, this.flowControl, this.lineState, this.frameFlag, this.timeout, (byte) 10, this.command, data, offset, count);
      }

      public byte[] ReadPayload()
      {
        AuthPayload.Command receivedCommand;
        byte[] payload = this.TakeFrame(out receivedCommand);
        if (payload != null && Logger2.Enabled)
          Logger2.Log(ResourceDecoder.ReadStringAt(26870), new object[] { this, this.GetSessionId(), payload.Length, BitConverter.ToString(payload) });
        return payload;
      }

      private int ReadFromStream(byte[] target, int offset, int count)
      {
        if (this.GetStream() == null)
          return 0;
        if (count <= 0)
          return 0;
        byte[] received = this.unread ?? this.GetStream().Receive(10, false);
        this.unread = null;
        if (received == null)
          return 0;
        int copied = Math.Min(received.Length, count);
        Buffer.BlockCopy(received, 0, target, offset, copied);
        // Bytes that do not fit are kept for the next read.
        if (copied < received.Length)
        {
          this.unread = new byte[received.Length - copied];
          Buffer.BlockCopy(received, copied, this.unread, 0, this.unread.Length);
        }
        return copied;
      }

      private void WriteToStream(byte[] data, int offset, int count)
      {
        this.GetStream().SendSegment(data, offset, count);
      }

      /// <summary>
      /// Timeouts below 1000 ms are raised to 1000.
      /// </summary>
      public void SetTimeout(uint value)
      {
        if (value < 1000U)
          this.timeout = 1000;
        else
          this.timeout = (int) value;
      }

      /// <summary>
      /// Stops at the first value with no mapping, so the fields after it keep their previous
      /// values.
      /// </summary>
      public void ConfigurePort(int baudRate, byte dataBits, AuthPayload.Parity parity, AuthPayload.StopBits stopBits)
      {
        if (!AuthPayload.FrameProtocol.TryGetBaudRate(baudRate, ref this.baudRate))
          return;
        if (!AuthPayload.FrameProtocol.TryGetDataBits(dataBits, ref this.dataBits))
          return;
        if (!AuthPayload.FrameProtocol.TryGetFlowControl(parity, ref this.flowControl))
          return;
        AuthPayload.FrameProtocol.TryGetStopBits(stopBits, ref this.frameFlag, ref this.lineState);
      }

      /// <summary>
      /// Setting 0 makes the next WriteFrame send a configuration frame again, unless 1000 *
      /// command + configuration is 0.
      /// </summary>
      public void ClearDeadline()
      {
        this.lastConfiguration = 0;
      }

      private void WriteFrame(
        AuthPayload.FrameProtocol.BaudRate baudRate,
        AuthPayload.FrameProtocol.DataBits dataBits,
        AuthPayload.FrameProtocol.FlowControl flowControl,
        AuthPayload.FrameProtocol.LineState lineState,
        AuthPayload.FrameProtocol.FrameFlag frameFlag,
        int timeout,
        byte retries,
        AuthPayload.Command frameCommand,
        byte[] data,
        int offset,
        int count)
      {
        if (data == null || data.Length == 0 || count == 0)
          return;
        // This resets the receive positions as well as the send position, so received bytes still
        // unread are dropped before every send.
        this.buffer.ClearBuffer();
        // Sequence numbers run 1 to 60000 and then wrap. At 60000 the counter resets to 0 and is
        // incremented, so the next frame is 1 and 0 is never used.
        if (this.sequence >= (ushort) 60000)
          this.sequence = (ushort) 0;
        ++this.sequence;
        int configuration = AuthPayload.FrameProtocol.EncodeConfiguration(baudRate, dataBits, flowControl, lineState, frameFlag);
        byte timeoutCode = AuthPayload.FrameProtocol.EncodeTimeout(timeout);
        // A configuration frame goes out only when command plus port configuration, timeout code
        // or retry count differ from the last one sent. The configuration is stored as 1000 *
        // command + configuration, so a change of command also forces a new configuration frame.
        if (this.lastConfiguration != 1000 * (int) frameCommand + configuration || this.lastTimeoutCode != timeoutCode || this.lastRetries != retries)
        {
          int length = 0;
          this.configBuffer[length++] = (byte) frameCommand;
          this.configBuffer[length++] = (byte) configuration;
          this.configBuffer[length++] = timeoutCode;
          this.configBuffer[length++] = retries;
          // The configuration frame takes its own sequence number and the data frame the next one.
          // Both go into the same send buffer and leave in a single Flush.
          this.buffer.AppendFrame(this.sequence, AuthPayload.Command.Configure, this.configBuffer, 0, (ushort) length);
          AuthPayload.FrameProtocol.PendingFrame configFrame = new AuthPayload.FrameProtocol.PendingFrame()
          {
            Count = 1,
            isEscaped = true
          };
          // Removing first lets a sequence number that has wrapped replace a stale pending entry
          // instead of making Add throw.
          if (this.pendingFrames.ContainsKey(this.sequence))
            this.pendingFrames.Remove(this.sequence);
          this.pendingFrames.Add(this.sequence, configFrame);
          if (this.sequence >= (ushort) 60000)
            this.sequence = (ushort) 0;
          ++this.sequence;
          this.lastConfiguration = 1000 * (int) frameCommand + configuration;
          this.lastTimeoutCode = timeoutCode;
          this.lastRetries = retries;
        }
        this.buffer.AppendFrame(this.sequence, frameCommand, data, offset, (ushort) count);
        this.buffer.Flush();
        AuthPayload.FrameProtocol.PendingFrame dataFrame = new AuthPayload.FrameProtocol.PendingFrame()
        {
          Count = 1,
          isEscaped = false
        };
        if (this.pendingFrames.ContainsKey(this.sequence))
          this.pendingFrames.Remove(this.sequence);
        this.pendingFrames.Add(this.sequence, dataFrame);
      }

      /// <summary>
      /// Reads replies until one matches a pending data frame, which is removed and its payload
      /// returned. Replies to configuration frames are consumed and skipped. The first reply with
      /// an unknown sequence is skipped, a second one ends the read with null. A failed read also
      /// gives null.
      /// </summary>
      private byte[] TakeFrame(out AuthPayload.Command receivedCommand)
      {
        bool skippedUnknown = false;
        ushort key;
        byte[] payload;
        while (this.buffer.TryReadFrame(out key, out receivedCommand, out payload))
        {
          if (!this.pendingFrames.ContainsKey(key))
          {
            if (skippedUnknown)
              return null;
            skippedUnknown = true;
            continue;
          }
          AuthPayload.FrameProtocol.PendingFrame frame = this.pendingFrames[key];
          this.pendingFrames.Remove(key);
          if (!frame.isEscaped)
            return payload;
        }
        return null;
      }

      private static bool TryGetBaudRate(int value, ref AuthPayload.FrameProtocol.BaudRate result)
      {
        switch (value)
        {
          case 300:
            result = AuthPayload.FrameProtocol.BaudRate.Baud300;
            return true;
          case 600:
            result = AuthPayload.FrameProtocol.BaudRate.Baud600;
            return true;
          case 1200:
            result = AuthPayload.FrameProtocol.BaudRate.Baud1200;
            return true;
          case 2400:
            result = AuthPayload.FrameProtocol.BaudRate.Baud2400;
            return true;
          case 4800:
            result = AuthPayload.FrameProtocol.BaudRate.Baud4800;
            return true;
          case 9600:
            result = AuthPayload.FrameProtocol.BaudRate.Baud9600;
            return true;
          case 14400:
            result = AuthPayload.FrameProtocol.BaudRate.Baud14400;
            return true;
          case 19200:
            result = AuthPayload.FrameProtocol.BaudRate.Baud19200;
            return true;
          case 28800:
            result = AuthPayload.FrameProtocol.BaudRate.Baud28800;
            return true;
          case 38400:
            result = AuthPayload.FrameProtocol.BaudRate.Baud38400;
            return true;
          case 57600:
            result = AuthPayload.FrameProtocol.BaudRate.Baud57600;
            return true;
          case 115200:
            result = AuthPayload.FrameProtocol.BaudRate.Baud115200;
            return true;
          default:
            return false;
        }
      }

      private static bool TryGetDataBits(int value, ref AuthPayload.FrameProtocol.DataBits result)
      {
        if (value == 7)
        {
          result = AuthPayload.FrameProtocol.DataBits.Seven;
          return true;
        }
        if (value == 8)
        {
          result = AuthPayload.FrameProtocol.DataBits.Eight;
          return true;
        }
        return false;
      }

      /// <summary>
      /// Parity None maps to no flow control and Even to enabled; any other parity stops
      /// ConfigurePort.
      /// </summary>
      private static bool TryGetFlowControl(AuthPayload.Parity parity, ref AuthPayload.FrameProtocol.FlowControl result)
      {
        if (parity == AuthPayload.Parity.None)
        {
          result = AuthPayload.FrameProtocol.FlowControl.None;
          return true;
        }
        if (parity == AuthPayload.Parity.Even)
        {
          result = AuthPayload.FrameProtocol.FlowControl.Enabled;
          return true;
        }
        return false;
      }

      private static bool TryGetStopBits(
        AuthPayload.StopBits stopBits,
        ref AuthPayload.FrameProtocol.FrameFlag flag,
        ref AuthPayload.FrameProtocol.LineState line)
      {
        switch (stopBits)
        {
          // One stop bit sets only the flag. Line state keeps its previous value, which
          // EncodeConfiguration ignores unless the flag is Double.
          case AuthPayload.StopBits.One:
            flag = AuthPayload.FrameProtocol.FrameFlag.Single;
            return true;
          case AuthPayload.StopBits.Two:
            flag = AuthPayload.FrameProtocol.FrameFlag.Double;
            line = AuthPayload.FrameProtocol.LineState.Normal;
            return true;
          case AuthPayload.StopBits.OnePointFive:
            flag = AuthPayload.FrameProtocol.FrameFlag.Double;
            line = AuthPayload.FrameProtocol.LineState.Extended;
            return true;
          default:
            return false;
        }
      }

      /// <summary>
      /// Bits 0-3 hold the baud code, bit 4 data bits, bit 5 flow control, bit 6 line state and bit
      /// 7 the frame flag. Line state is included only for the Double flag.
      /// </summary>
      private static int EncodeConfiguration(
        AuthPayload.FrameProtocol.BaudRate baudRate,
        AuthPayload.FrameProtocol.DataBits dataBits,
        AuthPayload.FrameProtocol.FlowControl flowControl,
        AuthPayload.FrameProtocol.LineState lineState,
        AuthPayload.FrameProtocol.FrameFlag frameFlag)
      {
        int configuration = 0;
        configuration |= (int) baudRate & 15;
        configuration |= (int) dataBits << 4;
        configuration |= (int) flowControl << 5;
        if (frameFlag == AuthPayload.FrameProtocol.FrameFlag.Double)
          configuration |= (int) lineState << 6;
        configuration |= (int) frameFlag << 7;
        return configuration;
      }

      /// <summary>
      /// The high nibble gives the unit (48 for seconds, 32 for hundreds of ms, 16 for tens, 0 for
      /// ms) and the low nibble a count of 0-15. Values above 15000 are clamped and remainders
      /// truncated: 2000 gives 50, 250 gives 34 (200 ms), 15000 gives 63.
      /// </summary>
      private static byte EncodeTimeout(int value)
      {
        if (value > 15000)
          value = 15000;
        int code = 0;
        if (value / 1000 >= 1)
        {
          code = 48;
          value /= 1000;
        }
        else if (value / 100 >= 1)
        {
          code = 32;
          value /= 100;
        }
        else if (value / 10 >= 1)
        {
          code = 16;
          value /= 10;
        }
        value &= 15;
        code |= value;
        return (byte) (code & 255);
      }

      private class PendingFrame
      {
        public int Count;
        public byte[] payload;
        public bool isEscaped;
        public AuthPayload.Command command;
      }

      private class FrameBuffer
      {
        private readonly AuthPayload.FrameProtocol owner;
        private byte[] receiveBuffer;
        private readonly byte[] sendBuffer;
        private int receiveLength;
        private int readPosition;
        private readonly Stopwatch stopwatch;
        private int writePosition;
        private bool isTransmitting;
        private readonly int[] crcTable;

        public int GetWritePosition() => this.writePosition;

        private void SetWritePosition(int value)
        {
          this.writePosition = value;
        }

        public int GetBufferLength() => this.receiveLength;

        public FrameBuffer(AuthPayload.FrameProtocol owner)
        {
          this.receiveBuffer = new byte[10240];
          // A configuration frame (13 bytes) plus a data frame (9 + count) must fit in 2000 bytes,
          // so payloads up to 1978 bytes fit. A larger one throws, and SendData then closes the
          // connection.
          this.sendBuffer = new byte[2000];
          this.crcTable = new int[]
          {
            0, 8801531, 9098509, 825846, 9692897, 1419802, 1651692, 10452759,
            10584377, 2608578, 2839604, 11344079, 3303384, 11807523, 12104405, 4128302,
            12930697, 4391538, 5217156, 13227903, 5679208, 13690003, 14450021, 5910942,
            6606768, 14844747, 15604413, 6837830, 16197969, 7431594, 8256604, 16494759,
            840169, 9084178, 8783076, 18463, 10434312, 1670131, 1434117, 9678590,
            11358416, 2825259, 2590173, 10602790, 4109873, 12122826, 11821884, 3289031,
            13213536, 5231515, 4409965, 12912278, 5929345, 14431610, 13675660, 5693559,
            6823513, 15618722, 14863188, 6588335, 16513208, 8238147, 7417269, 16212302,
            1680338, 10481449, 9664223, 1391140, 9061683, 788936, 36926, 8838341,
            12067563, 4091408, 3340262, 11844381, 2868234, 11372785, 10555655, 2579964,
            14478683, 5939616, 5650518, 13661357, 5180346, 13190977, 12967607, 4428364,
            8219746, 16457881, 16234863, 7468436, 15633027, 6866552, 6578062, 14816117,
            1405499, 9649856, 10463030, 1698765, 8819930, 55329, 803287, 9047340,
            11858690, 3325945, 4072975, 12086004, 2561507, 10574104, 11387118, 2853909,
            13647026, 5664841, 5958079, 14460228, 4446803, 12949160, 13176670, 5194661,
            7454091, 16249200, 16476294, 8201341, 14834538, 6559633, 6852199, 15647388,
            3360676, 11864927, 12161705, 4185682, 10527045, 2551230, 2782280, 11286707,
            9619101, 1346150, 1577872, 10379115, 73852, 8875143, 9172337, 899466,
            16124205, 7357910, 8182816, 16421083, 6680524, 14918455, 15678145, 6911546,
            5736468, 13747439, 14507289, 5968354, 12873461, 4334094, 5159928, 13170435,
            4167245, 12180150, 11879232, 3346363, 11301036, 2767959, 2532769, 10545498,
            10360692, 1596303, 1360505, 9604738, 913813, 9157998, 8856728, 92259,
            16439492, 8164415, 7343561, 16138546, 6897189, 15692510, 14936872, 6662099,
            5986813, 14488838, 13733104, 5750795, 13156124, 5174247, 4352529, 12855018,
            2810998, 11315341, 10498427, 2522496, 12124823, 4148844, 3397530, 11901793,
            9135439, 862644, 110658, 8912057, 1606574, 10407765, 9590435, 1317464,
            15706879, 6940164, 6651890, 14889737, 8145950, 16384229, 16161043, 7394792,
            5123014, 13133629, 12910283, 4370992, 14535975, 5997020, 5707818, 13718737,
            2504095, 10516836, 11329682, 2796649, 11916158, 3383173, 4130419, 12143240,
            8893606, 129117, 876971, 9121104, 1331783, 9576124, 10389322, 1625009,
            14908182, 6633453, 6925851, 15721184, 7380471, 16175372, 16402682, 8127489,
            4389423, 12891860, 13119266, 5137369, 13704398, 5722165, 6015427, 14517560
          };
          this.owner = owner;
          this.stopwatch = new Stopwatch();
          this.SetIsTransmitting(false);
        }

        public void ClearBuffer()
        {
          this.receiveLength = 0;
          this.readPosition = 0;
          this.SetWritePosition(0);
          this.SetIsTransmitting(false);
        }

        /// <summary>
        /// Frame layout: 3-byte CRC, 2-byte sequence (low byte first), 2-byte payload length (low
        /// byte first), 1 command byte, the payload, then a 1-byte sum. That is 8 header bytes plus
        /// count plus 1, so a 4-byte configuration payload gives a 13-byte frame. The CRC covers
        /// only the 5 bytes of sequence, length and command; the payload is covered only by the
        /// trailing sum.
        /// </summary>
        public void AppendFrame(ushort sequence, AuthPayload.Command frameCommand, byte[] data, int offset, ushort count)
        {
          int start = this.GetWritePosition();
          // The first 3 bytes are reserved here and filled by WriteCrc once the header bytes after
          // them are written.
          this.SetWritePosition(start + 3);
          this.sendBuffer[this.writePosition++] = (byte) (sequence & 255);
          this.sendBuffer[this.writePosition++] = (byte) (sequence >> 8 & 255);
          this.sendBuffer[this.writePosition++] = (byte) (count & 255);
          this.sendBuffer[this.writePosition++] = (byte) (count >> 8 & 255);
          this.sendBuffer[this.writePosition++] = (byte) frameCommand;
          Buffer.BlockCopy(data, offset, this.sendBuffer, this.GetWritePosition(), count);
          this.SetWritePosition(this.GetWritePosition() + count);
          byte checksum = 0;
          for (int i = offset; i < count; i++)
            checksum += data[i];
          // The stored byte is the payload sum plus 255 modulo 256, i.e. the sum minus one. For
          // payload 01 02 the sum is 3 and the byte is 0x02.
          this.sendBuffer[this.writePosition++] = (byte) (checksum + 255 & 255);
          this.WriteCrc(this.sendBuffer, start + 3, 5, this.sendBuffer, start);
        }

        public void Flush()
        {
          if (this.GetWritePosition() == 0)
            return;
          this.owner.WriteToStream(this.sendBuffer, 0, this.GetWritePosition());
        }

        public bool GetIsTransmitting() => this.isTransmitting;

        public void SetIsTransmitting(bool value)
        {
          this.isTransmitting = value;
        }

        public bool VerifyCrc(byte[] data, int offset, int count)
        {
          if (count < 8)
            return false;
          return (data[offset] | data[offset + 1] << 8 | data[offset + 2] << 16) == this.ComputeCrc(data, offset + 3, 5);
        }

        public bool TryReadFrame(out ushort sequence, out AuthPayload.Command frameCommand, out byte[] payload)
        {
          // Compaction starts once half of the 10240-byte receive buffer has been consumed.
          if (this.readPosition >= 5120)
            this.readPosition -= AuthPayload.FrameProtocol.FrameBuffer.Compact(this.readPosition, ref this.receiveBuffer, ref this.receiveLength);
          sequence = 0;
          payload = null;
          frameCommand = AuthPayload.Command.Invalid;
          int length = -1;
          this.stopwatch.Reset();
          this.stopwatch.Start();
          while (this.stopwatch.ElapsedMilliseconds <= 500L)
          {
            while (this.readPosition <= this.receiveLength - 8)
            {
              // Scans one byte at a time for a position whose first 3 bytes match the CRC of the
              // next 5, so noise before a frame is skipped.
              if ((this.receiveBuffer[this.readPosition] | this.receiveBuffer[this.readPosition + 1] << 8 | this.receiveBuffer[this.readPosition + 2] << 16) == this.ComputeCrc(this.receiveBuffer, this.readPosition + 3, 5))
              {
                length = this.receiveBuffer[this.readPosition + 5] | this.receiveBuffer[this.readPosition + 6] << 8;
                sequence = (ushort) (this.receiveBuffer[this.readPosition + 3] | this.receiveBuffer[this.readPosition + 4] << 8);
                frameCommand = (AuthPayload.Command) this.receiveBuffer[this.readPosition + 7];
                break;
              }
              ++this.readPosition;
            }
            if (length >= 0)
              break;
            // Ask for a full 8-byte header, or, when at least 8 bytes are already held but none
            // start a frame, for one byte more than is held so Fill waits for new data.
            int required = this.receiveLength - this.readPosition < 8 ? 8 : this.receiveLength - this.readPosition + 1;
            this.Fill(required, 500, this.stopwatch, this.readPosition, ref this.receiveBuffer, ref this.receiveLength);
            if (this.GetIsTransmitting())
              return false;
          }
          if (length < 0)
            return false;
          // A zero-length frame has no sum byte. Only its header is consumed, and true is returned
          // with a null payload.
          if (length == 0)
          {
            this.readPosition += 8;
            return true;
          }
          this.stopwatch.Reset();
          this.stopwatch.Start();
          // length + 1 includes the trailing sum byte.
          if (!this.Fill(length + 1, 500, this.stopwatch, this.readPosition + 8, ref this.receiveBuffer, ref this.receiveLength))
            return false;
          byte checksum = 0;
          for (int i = this.readPosition + 8; i < this.readPosition + 8 + length; i++)
            checksum += this.receiveBuffer[i];
          checksum = (byte) (checksum + 255 & 255);
          bool valid = checksum == this.receiveBuffer[this.readPosition + 8 + length];
          if (valid)
          {
            payload = new byte[length];
            Buffer.BlockCopy(this.receiveBuffer, this.readPosition + 8, payload, 0, length);
          }
          // The frame is consumed whether or not the sum matched; a mismatch returns false, which
          // ends TakeFrame's loop.
          this.readPosition += 8 + length + 1;
          return valid;
        }

        /// <summary>
        /// Reads until count bytes are held from start, the timeout passes, the buffer is full or
        /// transmitting is flagged. Returns whether count bytes are held.
        /// </summary>
        private bool Fill(int count, int timeout, Stopwatch timer, int start, ref byte[] target, ref int length)
        {
          if (length - start >= count)
            return true;
          while (timer.ElapsedMilliseconds <= timeout)
          {
            if (this.GetIsTransmitting())
              return false;
            int read = this.owner.ReadFromStream(target, length, target.Length - length);
            if (read <= 0)
              continue;
            length += read;
            if (length - start >= count || length >= target.Length)
              break;
          }
          return length - start >= count;
        }

        /// <summary>
        /// Moves the unread bytes to the front and returns the shift, which the caller subtracts
        /// from readPosition. An offset of 0 leaves the buffer as it is.
        /// </summary>
        private static int Compact(int offset, ref byte[] target, ref int length)
        {
          if (offset == 0)
            return 0;
          int index = 0;
          for (int source = offset; source < length; source++)
            target[index++] = target[source];
          length -= offset;
          return offset;
        }

        /// <summary>
        /// 24-bit table-driven CRC with a fixed start value. Each table index comes from bits 16-23
        /// of the running value XOR the next byte, and the result is masked to 24 bits.
        /// </summary>
        private int ComputeCrc(byte[] data, int offset, int count)
        {
          int crc = 11994318;
          while (count-- > 0)
          {
            int index = (crc >> 8 >> 8 ^ data[offset++]) & 255;
            crc <<= 8;
            crc ^= this.crcTable[index];
          }
          return crc & 16777215;
        }

        /// <summary>
        /// Writes the 24-bit value low byte first into 3 bytes.
        /// </summary>
        private void WriteCrc(byte[] source, int offset, int count, byte[] target, int targetOffset)
        {
          int crc = this.ComputeCrc(source, offset, count);
          target[targetOffset++] = (byte) (crc & 255);
          target[targetOffset++] = (byte) (crc >> 8 & 255);
          target[targetOffset] = (byte) (crc >> 16 & 255);
        }
      }
    }

    /// <summary>
    /// Minimal JSON reader. Its builder, list pool and member caches are thread-static, so every
    /// thread has its own and no locking is needed.
    /// </summary>
    public abstract class JsonSerializer
    {
      [ThreadStatic]
      private static Stack<List<string>> splitPool;
      [ThreadStatic]
      private static StringBuilder builder;
      [ThreadStatic]
      private static Dictionary<Type, Dictionary<string, FieldInfo>> fieldCache;
      [ThreadStatic]
      private static Dictionary<Type, Dictionary<string, PropertyInfo>> propertyCache;

      public static T Deserialize<T>(string json)
      {
        if (propertyCache == null)
          propertyCache = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
        if (fieldCache == null)
          fieldCache = new Dictionary<Type, Dictionary<string, FieldInfo>>();
        if (builder == null)
          builder = new StringBuilder();
        if (splitPool == null)
          splitPool = new Stack<List<string>>();
        // The builder is shared with AppendString and Split. Deserialize turns it into a string
        // before parsing starts, because Split clears it.
        builder.Length = 0;
        for (int i = 0; i < json.Length; i++)
        {
          char c = json[i];
          if (c == '"')
            i = AuthPayload.JsonSerializer.AppendString(true, i, json);
          else if (!char.IsWhiteSpace(c))
            builder.Append(c);
        }
        return (T) AuthPayload.JsonSerializer.ParseValue(typeof (T), builder.ToString());
      }

      /// <summary>
      /// Copies a quoted string with its quotes and returns the index of the closing quote. Keeping
      /// backslashes stops an escaped quote from ending the string. An unterminated string returns
      /// the last index.
      /// </summary>
      private static int AppendString(bool appendEscapeCharacter, int startIndex, string json)
      {
        builder.Append(json[startIndex]);
        for (int i = startIndex + 1; i < json.Length; i++)
        {
          if (json[i] == '\\')
          {
            if (appendEscapeCharacter)
              builder.Append(json[i]);
            builder.Append(json[i + 1]);
            i++;
          }
          else if (json[i] == '"')
          {
            builder.Append(json[i]);
            return i;
          }
          else
            builder.Append(json[i]);
        }
        return json.Length - 1;
      }

      /// <summary>
      /// Splits inside the outer brackets on commas and colons at depth 0, so an object gives
      /// alternating key and value. For {"a":1,"b":[2,3]} the parts are "a" (quotes kept), 1, "b",
      /// [2,3]. Empty brackets give an empty list.
      /// </summary>
      private static List<string> Split(string json)
      {
        List<string> parts = splitPool.Count > 0 ? splitPool.Pop() : new List<string>();
        parts.Clear();
        if (json.Length == 2)
          return parts;
        int depth = 0;
        builder.Length = 0;
        for (int i = 1; i < json.Length - 1; i++)
        {
          switch (json[i])
          {
            case '[':
            case '{':
              depth++;
              break;
            case ']':
            case '}':
              depth--;
              break;
            case '"':
              i = AuthPayload.JsonSerializer.AppendString(true, i, json);
              continue;
            case ',':
            case ':':
              if (depth == 0)
              {
                parts.Add(builder.ToString());
                builder.Length = 0;
                continue;
              }
              break;
          }
          builder.Append(json[i]);
        }
        parts.Add(builder.ToString());
        return parts;
      }

      internal static object ParseValue(Type type, string json)
      {
        if (type == typeof (string))
        {
          if (json.Length <= 2)
            return string.Empty;
          StringBuilder result = new StringBuilder(json.Length);
          for (int i = 1; i < json.Length - 1; i++)
          {
            if (json[i] == '\\' && i + 1 < json.Length - 1)
            {
              int index = ResourceDecoder.ReadStringAt(26912).IndexOf(json[i + 1]);
              if (index >= 0)
              {
                result.Append(ResourceDecoder.ReadStringAt(26932)[index]);
                i++;
                continue;
              }
              if (json[i + 1] == 'u' && i + 5 < json.Length - 1)
              {
                uint code;
                if (uint.TryParse(json.Substring(i + 2, 4), NumberStyles.AllowHexSpecifier, (IFormatProvider) null, out code))
                {
                  result.Append((char) code);
                  i += 5;
                  continue;
                }
              }
            }
            result.Append(json[i]);
          }
          return result.ToString();
        }
        if (type.IsPrimitive)
          return Convert.ChangeType(json, type, CultureInfo.InvariantCulture);
        if (type == typeof (decimal))
        {
          decimal number;
          decimal.TryParse(json, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
          return number;
        }
        if (json == ResourceDecoder.ReadStringAt(11172))
          return null;
        if (type.IsEnum)
        {
          if (json[0] == '"')
            json = json.Substring(1, json.Length - 2);
          try
          {
            return Enum.Parse(type, json, false);
          }
          catch
          {
            // An unparsable enum name returns a boxed int 0, not a value of the enum type.
            return 0;
          }
        }
        if (type.IsArray)
        {
          Type elementType = type.GetElementType();
          if (json[0] != '[' || json[json.Length - 1] != ']')
            return null;
          List<string> elements = AuthPayload.JsonSerializer.Split(json);
          Array array = Array.CreateInstance(elementType, elements.Count);
          for (int i = 0; i < elements.Count; i++)
            array.SetValue(AuthPayload.JsonSerializer.ParseValue(elementType, elements[i]), i);
          splitPool.Push(elements);
          return array;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof (List<>))
        {
          Type listType = type.GetGenericArguments()[0];
          if (json[0] != '[' || json[json.Length - 1] != ']')
            return null;
          List<string> elements = AuthPayload.JsonSerializer.Split(json);
          IList list = (IList) type.GetConstructor(new Type[] { typeof (int) }).Invoke(new object[] { elements.Count });
          for (int i = 0; i < elements.Count; i++)
            list.Add(AuthPayload.JsonSerializer.ParseValue(listType, elements[i]));
          splitPool.Push(elements);
          return list;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof (Dictionary<,>))
        {
          Type[] arguments = type.GetGenericArguments();
          Type keyType = arguments[0];
          Type valueType = arguments[1];
          if (keyType != typeof (string))
            return null;
          if (json[0] != '{' || json[json.Length - 1] != '}')
            return null;
          List<string> elements = AuthPayload.JsonSerializer.Split(json);
          // An odd count means a key without a value, so null is returned.
          if (elements.Count % 2 != 0)
            return null;
          IDictionary dictionary = (IDictionary) type.GetConstructor(new Type[] { typeof (int) }).Invoke(new object[] { elements.Count / 2 });
          for (int i = 0; i < elements.Count; i += 2)
          {
            // Keys of two characters or fewer, i.e. the empty key "", are skipped.
            if (elements[i].Length <= 2)
              continue;
            string key = elements[i].Substring(1, elements[i].Length - 2);
            object value = AuthPayload.JsonSerializer.ParseValue(valueType, elements[i + 1]);
            dictionary.Add(key, value);
          }
          return dictionary;
        }
        // Objects become Dictionary<string, object>, arrays List<object>, and numbers int or
        // double. The constructor's pattern match depends on these types.
        if (type == typeof (object))
          return AuthPayload.JsonSerializer.ParseAnonymousValue(json);
        if (json[0] == '{' && json[json.Length - 1] == '}')
          return AuthPayload.JsonSerializer.ParseObject(type, json);
        return null;
      }

      private static object ParseAnonymousValue(string json)
      {
        if (json.Length == 0)
          return null;
        if (json[0] == '{' && json[json.Length - 1] == '}')
        {
          List<string> elements = AuthPayload.JsonSerializer.Split(json);
          if (elements.Count % 2 != 0)
            return null;
          Dictionary<string, object> dictionary = new Dictionary<string, object>(elements.Count / 2);
          for (int i = 0; i < elements.Count; i += 2)
            dictionary.Add(elements[i].Substring(1, elements[i].Length - 2), AuthPayload.JsonSerializer.ParseAnonymousValue(elements[i + 1]));
          return dictionary;
        }
        if (json[0] == '[' && json[json.Length - 1] == ']')
        {
          List<string> items = AuthPayload.JsonSerializer.Split(json);
          List<object> list = new List<object>(items.Count);
          for (int i = 0; i < items.Count; i++)
            list.Add(AuthPayload.JsonSerializer.ParseAnonymousValue(items[i]));
          return list;
        }
        if (json[0] == '"' && json[json.Length - 1] == '"')
          return json.Substring(1, json.Length - 2).Replace(ResourceDecoder.ReadStringAt(26952), string.Empty);
        if (char.IsDigit(json[0]) || json[0] == '-')
        {
          if (json.Contains(ResourceDecoder.ReadStringAt(26958)))
          {
            double number;
            double.TryParse(json, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            return number;
          }
          // A number that does not fit in int, or fails to parse, becomes 0.
          int integer;
          int.TryParse(json, out integer);
          return integer;
        }
        if (json == ResourceDecoder.ReadStringAt(26964))
          return true;
        if (json == ResourceDecoder.ReadStringAt(26976))
          return false;
        return null;
      }

      /// <summary>
      /// Names match case-insensitively. IgnoreDataMember excludes a member, and a DataMember name
      /// replaces the member name. Two names equal apart from case make Add throw.
      /// </summary>
      private static Dictionary<string, T> CreateMemberNameDictionary<T>(T[] members) where T : MemberInfo
      {
        Dictionary<string, T> nameToMember = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < members.Length; i++)
        {
          T member = members[i];
          if (member.IsDefined(typeof (IgnoreDataMemberAttribute), true))
            continue;
          string memberName = member.Name;
          if (member.IsDefined(typeof (DataMemberAttribute), true))
          {
            DataMemberAttribute dataMember = (DataMemberAttribute) Attribute.GetCustomAttribute(member, typeof (DataMemberAttribute), true);
            if (!string.IsNullOrEmpty(dataMember.Name))
              memberName = dataMember.Name;
          }
          nameToMember.Add(memberName, member);
        }
        return nameToMember;
      }

      private static object ParseObject(Type type, string json)
      {
        // The object is created without running a constructor, so field initializers do not apply.
        // Fields win over properties of the same name, unknown keys are ignored, and an odd
        // element count returns the empty instance.
        object instance = FormatterServices.GetUninitializedObject(type);
        List<string> elements = AuthPayload.JsonSerializer.Split(json);
        if (elements.Count % 2 != 0)
          return instance;
        Dictionary<string, FieldInfo> nameToField;
        if (!fieldCache.TryGetValue(type, out nameToField))
        {
          nameToField = AuthPayload.JsonSerializer.CreateMemberNameDictionary<FieldInfo>(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy));
          fieldCache.Add(type, nameToField);
        }
        Dictionary<string, PropertyInfo> nameToProperty;
        if (!propertyCache.TryGetValue(type, out nameToProperty))
        {
          nameToProperty = AuthPayload.JsonSerializer.CreateMemberNameDictionary<PropertyInfo>(type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy));
          propertyCache.Add(type, nameToProperty);
        }
        for (int i = 0; i < elements.Count; i += 2)
        {
          if (elements[i].Length <= 2)
            continue;
          string key = elements[i].Substring(1, elements[i].Length - 2);
          string value = elements[i + 1];
          FieldInfo fieldInfo;
          PropertyInfo propertyInfo;
          if (nameToField.TryGetValue(key, out fieldInfo))
            fieldInfo.SetValue(instance, AuthPayload.JsonSerializer.ParseValue(fieldInfo.FieldType, value));
          else if (nameToProperty.TryGetValue(key, out propertyInfo))
            propertyInfo.SetValue(instance, AuthPayload.JsonSerializer.ParseValue(propertyInfo.PropertyType, value), (object[]) null);
        }
        return instance;
      }
    }
  }
}
