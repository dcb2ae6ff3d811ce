/*
 * Reads and writes raw bytes over a socket connection for one client. On receive it cuts out every
 * 41-byte frame addressed to the configured client id and returns the remaining bytes. An optional
 * idle timeout is also kept: a stopwatch is restarted on each received block and on Reset, and
 * Check drops the connection once 180000 ms pass without data. Any send or receive exception, or a
 * timeout, closes and disposes the socket, sets the caller's reference to null, and then invokes
 * the handler registered through AddFrameHandler. Each subscribe method keeps only its latest
 * callback.
 */
using System;
using System.Diagnostics;
using System.Linq;

using ByteCountCallbacks;
using Delegates;
using Diagnostics;
using R2Protocols;
using SocketTransport;


namespace Syretec.ServerRouter.Protocols
{
  public class R2ProtocolSprutNet : IR2Protocol, IDisposable
  {
    #region Fileds
    private R2ProtocolHandler onTimeControl;
    private ByteCountCallback onSendedData;
    private ByteCountCallback onRecivedData;
    private string _toStringInfo;
    private readonly bool _useReceiveDataTimeOut;
    private readonly string ServerId;
    private readonly string ClientId;
    private readonly Stopwatch _timeOutControl = new Stopwatch();
    #endregion

    #region Constructors
    public R2ProtocolSprutNet(string toStringInfo, bool useReceiveDataTimeOut, string serverId, string clientId)
    {
      _toStringInfo = toStringInfo;
      ServerId = serverId;
      ClientId = clientId;
      _useReceiveDataTimeOut = useReceiveDataTimeOut;
    }
    #endregion

    #region Methods
    /// <summary>
    /// string отображения.
    /// </summary>
    public override string ToString() => _toStringInfo ?? (_toStringInfo = GetType().Name);

    /// <summary>
    /// Only drops the callbacks; it does not touch the stopwatch or any socket.
    /// </summary>
    void IDisposable.Dispose()
    {
      onTimeControl = null;
      onSendedData = null;
      onRecivedData = null;
    }
    #endregion

    #region Overrides
    void IR2Protocol.ReceiveFrame(ref SocketConnection socket)
    {
    }

    void IR2Protocol.ProcessClient(ref SocketConnection socket)
    {
    }

    /// <summary>
    /// Until Reset or a receive first restarts the stopwatch, ElapsedMilliseconds stays 0, so no
    /// timeout can fire.
    /// </summary>
    void IR2Protocol.Check(ref SocketConnection socket)
    {
      if (socket == null)
        return;

      if (_useReceiveDataTimeOut)
      {
        if (_timeOutControl.ElapsedMilliseconds >= 180000)
        {
          if (Logger2.Enabled)
            Logger2.Log("{ProtocolBase} Would be removed: TcpIdle " + 180000.ToString() + " ms", new object[] { this });

          try
          {
            // Close-and-dispose failures are swallowed so the callback below still runs.
            socket.CloseConnection(true);
            socket.Dispose();
            socket = null;
          }
          catch (Exception)
          {
          }

          onTimeControl?.Invoke(this);
        }
      }
    }

    /// <summary>
    /// The sent byte count is reported only after Send returns without throwing.
    /// </summary>
    void IR2Protocol.SendData(ref SocketConnection socket, byte[] data)
    {
      try
      {
        if (Logger2.Enabled)
          Logger2.Log("{ProtocolBase} SendData: {Send} : {SendBytes}",
            new object[] { this, data.Length, BitConverter.ToString(data) });

        socket.Send(data);
        var handler = onSendedData;
        handler?.Invoke(this, data.Length);
      }
      catch(Exception ex)
      {
        if (Logger2.Enabled)
          Logger2.Log("{ProtocolBase} OnSendData: " + ex, new object[] { this });
        
        try
        {
          socket.CloseConnection(true);
          socket.Dispose();
          socket = null;
        }
        catch (Exception)
        {
        }

        onTimeControl?.Invoke(this);
      }
    }

    /// <summary>
    /// Returns null when nothing was read or when the whole block was a single matching frame.
    /// </summary>
    byte[] IR2Protocol.ReadData(ref SocketConnection socket)
    {
      byte[] data = null;
      string test;
      string[] element;
      
      try
      {
        data = socket.Receive(5, false);
        if (data == null)
          return data;

        if (Logger2.Enabled)
          Logger2.Log("{ProtocolBase} ReceiveData: {Data} : {DataBytes}",
            new object[] { this, data.Length, BitConverter.ToString(data) });

        // Any received block counts as activity, whether or not it holds frames.
        if (_useReceiveDataTimeOut)
          _timeOutControl.Restart();

        onRecivedData?.Invoke(this, data.Length);

        for (var count = 0; count < data.Length - 5; count++)
        {
          // A byte equal to 35 marks a possible frame start, and the 41-byte window from there is
          // tested.
          if (data[count] != 35)
            continue;

          if (data.Length < 41 + count)
            continue;

          test = System.Text.Encoding.ASCII.GetString(data, count, 41);

          // Exactly five separators split the window into six fields, and field 2 must equal
          // ClientId.
          if (test.Count(f => f == '#') != 5)
            continue;

          element = test.Split('#');

          if (element.Length != 6)
            continue;

          var clientid = element[2];

          if (string.IsNullOrWhiteSpace(clientid))
            continue;

          if (clientid != ClientId)
            continue;

          if (count == 0 && data.Length == 41)
          {
            data = null;
            break;
          }

          // Removes the 41 frame bytes at count. For example, with 50 bytes and count 3, the new
          // buffer has 9 bytes: indices 0–2 are copied from 0–2 and 3–8 from 44–49.
          byte[] new_data = new byte[data.Length - 41];

          for (int i = 0; i < new_data.Length; i++)
            new_data[i] = data[i + (i < count ? 0 : 41)];

          data = new_data;
          // The scan starts again near the front of the shortened buffer.
          count = 0;
        }
      }
      catch (Exception e)
      {
        if (Logger2.Enabled)
          Logger2.Log("{ProtocolBase} OnReceiveData: " + e, new object[] { this });

        try
        {
          socket.CloseConnection(true);
          socket.Dispose();
          socket = null;
        }
        catch (Exception)
        {
        }

        // Whatever data held when the exception was thrown is still returned.
        onTimeControl?.Invoke(this);
      }

      return data;
    }

    void IR2Protocol.Reset()
    {
      if (_useReceiveDataTimeOut)
        _timeOutControl.Restart();
    }

    /// <summary>
    /// Each call replaces the earlier handler instead of adding to it.
    /// </summary>
    void IR2Protocol.AddFrameHandler(R2ProtocolHandler target) => onTimeControl = target;

    void IR2Protocol.SubscribeByteCount(ByteCountCallback target) => onSendedData = target;

    void IR2Protocol.SubscribeReceivedByteCount(ByteCountCallback target) => onRecivedData = target;
    #endregion
  }
}
