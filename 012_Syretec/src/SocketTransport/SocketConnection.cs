/*
 * Wraps one TCP socket with optional logging, sent and received byte counters, liveness polling
 * and sleep-based waits for sending and receiving. Connect resolves the host, opens an IPv4 stream
 * socket and turns on NoDelay. SendSegment and Receive check the link through PollChecked before
 * they touch the socket. Any unexpected exception quietly closes the connection and is rethrown as
 * a ProcessException. The socket, the reused receive buffer and one stopwatch that times each
 * blocking call are shared by all methods. A socket must be present, given to the constructor, to
 * SetSocket or made by Connect, before Send or Receive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

using ErrorHandling;
using Resources;
using StringTable;

namespace SocketTransport
{
    internal class SocketConnection : IDisposable
    {
        public delegate void LogHandler (string message);
        public delegate void ErrorHandler (string message, Exception exception);

        /// <summary>
        /// Sets the defaults: a 5000 ms send timeout, a reused 32 KiB receive buffer and a 10 ms
        /// wait step. There is no socket until Connect or SetSocket runs.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public SocketConnection ()
        {
            _timeout = 5000;
            _receiveBuffer = new byte[32 * 1024];

            ChunkSize = 10;
            _stopwatch = new Stopwatch ();
            _host = String.Empty;

            SetVerbose (false);
        }

        /// <summary>
        /// Takes over a socket that is already open. NoDelay is set only when one was given; the
        /// byte counters already start at zero from the chained constructor.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public SocketConnection (Socket socket)
            : this ()
        {
            _socket = socket;

            if (_socket != null)
            {
                EnableNoDelay ();
            }
        }

        /// <summary>
        /// Most callers test LogMessage for null before they build a message, so the formatting and
        /// resource lookups are skipped when nobody listens.
        /// </summary>
        public LogHandler
        LogMessage;
        /// <summary>
        /// Gets the warnings raised when one blocking connect, close, send or receive takes more
        /// than 30000 ms.
        /// </summary>
        public LogHandler
        ErrorMessage;
        public ErrorHandler
        Faulted;

        private bool
        _verbose;
        private int
        _timeout;
        /// <summary>
        /// SendSegment adds to this before its send loop runs, so it counts bytes handed to the
        /// send path, not bytes the peer confirmed.
        /// </summary>
        private int
        _bytesSent;
        /// <summary>
        /// Counts received bytes only; it grows only when a receive returns more than zero.
        /// </summary>
        private int
        _bytesTransferred;
        private Socket
        _socket;
        /// <summary>
        /// One buffer is reused by every Receive, which caps a single receive at 32768 bytes.
        /// Receive copies the data out, so callers never hold this array.
        /// </summary>
        private readonly byte[] _receiveBuffer;
        /// <summary>
        /// Milliseconds slept per wait step in SendSegment and Receive. It also sets the smallest
        /// Receive timeout that will wait at all.
        /// </summary>
        protected int
        ChunkSize;
        private readonly Stopwatch
        _stopwatch;
        private string
        _host;
        private int
        _port;

        /// <summary>
        /// Handlers are cleared first, so the close below writes no log output. Close is skipped
        /// when there is no socket or it reports not connected.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual void Dispose ()
        {
            LogMessage = null;
            ErrorMessage = null;
            Faulted = null;

            if (Connected)
            {
                Close ();
            }
        }

        /// <summary>
        /// Socket.Connected reports the state as of the last socket operation, so a peer that went
        /// away may still read as connected until PollChecked or an I/O call finds out.
        /// </summary>
        public virtual bool Connected
        {
            [MethodImpl (MethodImplOptions.NoInlining)]
            get
            {
                if (_socket != null)
                {
                    return _socket.Connected;
                }
                else
                {
                    return false;
                }
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public bool GetVerbose ()
        {
            return _verbose;
        }
        [MethodImpl (MethodImplOptions.NoInlining)]
        public void SetVerbose (bool value)
        {
            _verbose = value;
        }
        [MethodImpl (MethodImplOptions.NoInlining)]
        public Socket GetSocket ()
        {
            return _socket;
        }
        /// <summary>
        /// Resets both counters and replaces the socket reference without closing the socket held
        /// before.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public void SetSocket (Socket socket)
        {
            SetBytesSent (0);
            SetBytesTransferred (0);

            _socket = socket;

            EnableNoDelay ();
        }

        /// <summary>
        /// Any current socket is closed first, with errors ignored. Only a fully successful connect
        /// records the host and port.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual void Connect (string host, int port)
        {
            try
            {
                if (LogMessage != null)
                {
                    Log (String.Format (ResourceDecoder.ReadStringAt (6670), host, port));
                }

                if (_socket != null)
                {
                    CloseConnection (true);
                }

                IPAddress address;
                try
                {
                    address = IPAddress.Parse (host);
                }
                catch (Exception)
                {
                    // Falls back to DNS when the host is not an IP literal.
                    IPAddress[] addresses = Dns.GetHostEntry (host).AddressList;
                    // Picks the first IPv4 address, or else the first address of any kind. For
                    // example, a list of [IPv6, IPv4] picks the IPv4 entry. An empty list throws
                    // here and ends up as CannotConnect.
                    address = Array.Find (addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
                }

                EndPoint endPoint = new IPEndPoint (address, port);

                _socket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // The stopwatch is restarted right before the blocking connect, so the 30000 ms
                // check below measures the connect alone. A slow connect is only reported, not
                // dropped.
                _stopwatch.Restart ();
                _socket.Connect (endPoint);

                _host = host;
                _port = port;

                EnableNoDelay ();
                SetBytesSent (0);
                SetBytesTransferred (0);

                if (_stopwatch.ElapsedMilliseconds > 30000)
                {
                    LogError (String.Format (ResourceDecoder.ReadStringAt (6766), _stopwatch.ElapsedMilliseconds));
                }

                if (LogMessage != null)
                {
                    Log (ResourceDecoder.ReadStringAt (6876));
                }
            }
            catch (Exception ex)
            {
                // The reference is dropped so Connected and PollChecked treat the connection as
                // absent.
                _socket = null;
                throw new ProcessException
                (
                    ResourceStrings.TitleText,
                    ErrorDetails.CannotConnect,
                    ex
                );
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual void Close ()
        {
            CloseConnection (false);
        }

        /// <summary>
        /// ignoreErrors is true for the internal calls made after send, receive or poll failures.
        /// The finally block always drops the socket reference, even when a ProcessException is
        /// thrown.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual void CloseConnection (bool ignoreErrors)
        {
            try
            {
                if (LogMessage != null)
                {
                    Log (String.Format (ResourceDecoder.ReadStringAt (6926), ignoreErrors));
                }

                // With no socket, closing does nothing but log.
                if (_socket == null)
                {
                    if (LogMessage != null)
                    {
                        Log (ResourceDecoder.ReadStringAt (6994));
                    }
                    return;
                }

                _stopwatch.Reset ();
                _stopwatch.Start ();

                // Both directions are shut down before Close. If Shutdown throws, Close is not
                // reached, the error becomes CannotDisconnect unless errors are ignored, and the
                // reference is still cleared.
                _socket.Shutdown (SocketShutdown.Both);
                _socket.Close ();

                if (_stopwatch.ElapsedMilliseconds > 30000)
                {
                    LogError (String.Format (ResourceDecoder.ReadStringAt (7094), _stopwatch.ElapsedMilliseconds));
                }

                if (LogMessage != null)
                {
                    Log (ResourceDecoder.ReadStringAt (7216));
                }
            }
            catch (Exception e)
            {
                if (ignoreErrors)
                {
                    return;
                }
                throw new ProcessException
                (
                    ResourceStrings.CaptionText,
                    ErrorDetails.CannotDisconnect,
                    e
                );
            }
            finally
            {
                _socket = null;
            }
        }

        /// <summary>
        /// Applies only to the SendSegment wait loop; Receive takes its own timeout argument.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual int GetTimeout ()
        {
            return _timeout;
        }
        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual void SetTimeout (int value)
        {
            _timeout = value;
        }
        /// <summary>
        /// Returns false when there is no connected socket, the same value as a connected
        /// non-blocking socket.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual bool GetBlocking ()
        {
            if (_socket != null && _socket.Connected)
            {
                return _socket.Blocking;
            }

            return false;
        }
        /// <summary>
        /// Does nothing when there is no connected socket.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual void SetBlocking (bool value)
        {
            if (_socket != null && _socket.Connected)
            {
                _socket.Blocking = value;
            }
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public int GetBytesSent ()
        {
            return _bytesSent;
        }
        [MethodImpl (MethodImplOptions.NoInlining)]
        private void SetBytesSent (int value)
        {
            _bytesSent = value;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public int GetBytesTransferred ()
        {
            return _bytesTransferred;
        }
        [MethodImpl (MethodImplOptions.NoInlining)]
        private void SetBytesTransferred (int value)
        {
            _bytesTransferred = value;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual string GetHost ()
        {
            return _host;
        }
        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual int GetPort ()
        {
            return _port;
        }

        /// <summary>
        /// A null buffer fails at buffer.Length before SendSegment's try block, so that exception
        /// is not wrapped.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual void Send (byte[] buffer)
        {
            SendSegment (buffer, 0, buffer.Length);
        }
        /// <summary>
        /// Poll(Status) throws NotConnected or Error when the link is down, and it closes the
        /// socket before it throws. ProcessExceptions pass through unchanged; any other exception
        /// closes the connection quietly and becomes CannotSend.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual void SendSegment (byte[] buffer, int offset, int count)
        {
            try
            {
                if (LogMessage != null)
                {
                    Log (ResourceDecoder.ReadStringAt (7272) + FormatBytesRange (buffer, offset, count, GetVerbose ()) + ResourceDecoder.ReadStringAt (7324) + String.Format (ResourceDecoder.ReadStringAt (7334), offset, count));
                }

                // Counted before any byte is written, so a send that fails is still included.
                SetBytesSent (GetBytesSent () + count);
                Poll (LinkMode.Status);

                int sent = 0;
                int waited = 0;

                // Socket.Send may accept fewer bytes than asked, so the rest is resent from offset
                // plus sent. For example, with count 1000, a first write of 600 sleeps 10 ms, then
                // writes 400 more and breaks. With the 5000 ms default, 500 short writes raise
                // Timeout, which does not close the socket.
                while (true)
                {
                    _stopwatch.Restart ();

                    int written = _socket.Send (buffer, offset + sent, count - sent, SocketFlags.None);

                    if (_stopwatch.ElapsedMilliseconds > 30000)
                    {
                        LogError (String.Format (ResourceDecoder.ReadStringAt (7382), _stopwatch.ElapsedMilliseconds));
                    }

                    sent += written;

                    if (sent >= count)
                    {
                        break;
                    }

                    Thread.Sleep (ChunkSize);
                    waited += ChunkSize;

                    if (waited >= GetTimeout ())
                    {
                        throw new ProcessException
                        (
                            ResourceStrings.ButtonOkText,
                            ErrorDetails.Timeout,
                            null
                        );
                    }
                }

                if (LogMessage != null)
                {
                    Log (ResourceDecoder.ReadStringAt (7484));
                }
            }
            catch (ProcessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                CloseConnection (true);

                throw new ProcessException
                (
                    ResourceStrings.FooterText,
                    ErrorDetails.CannotSend,
                    ex
                );
            }
        }

        /// <summary>
        /// Waits up to timeout milliseconds for buffered data, then does a single receive. It
        /// returns null on a timeout when throwOnTimeout is false, or when zero bytes arrive.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual byte[] Receive (int timeout, bool throwOnTimeout)
        {
            byte[] data = null;

            try
            {
                // With throwOnError true, a dead link throws inside PollChecked, so this branch is
                // reached only when there is no socket at all.
                if (!PollChecked (LinkMode.Status, true))
                {
                    throw new ProcessException
                    (
                        ResourceStrings.ErrorHeaderText,
                        ErrorDetails.NotConnected,
                        null
                    );
                }

                int waited = 0;

                while (!HasData ())
                {
                    // A timeout below ChunkSize makes the call non-blocking: with no data waiting
                    // it returns null at once, even if throwOnTimeout is true.
                    if (timeout < ChunkSize)
                    {
                        return null;
                    }

                    Thread.Sleep (ChunkSize);
                    // Waits in ChunkSize steps. For example, with timeout 25 it sleeps at 10, 20
                    // and 30 ms; at 30, which is at least 25, it returns null or throws.
                    waited += ChunkSize;

                    if (waited >= timeout)
                    {
                        if (!throwOnTimeout)
                        {
                            return null;
                        }

                        throw new ProcessException
                        (
                            ResourceStrings.ButtonOkText,
                            ErrorDetails.Timeout,
                            null
                        );
                    }
                }

                // Select is given 10 microseconds here, so this is a readiness check, not a wait.
                Poll (LinkMode.Read);
                _stopwatch.Restart ();

                // One call returns whatever is buffered, up to 32768 bytes, which may be part of a
                // larger message or several messages together.
                int received = _socket.Receive (_receiveBuffer, _receiveBuffer.Length, SocketFlags.None);

                if (received > 0)
                {
                    SetBytesTransferred (GetBytesTransferred () + received);
                }

                if (_stopwatch.ElapsedMilliseconds > 30000)
                {
                    LogError (String.Format (ResourceDecoder.ReadStringAt (7530), _stopwatch.ElapsedMilliseconds));
                }

                // With zero bytes, data stays null, and the log line shows a count of 0 with an
                // empty dump.
                if (received > 0)
                {
                    data = new byte[received];
                    Buffer.BlockCopy (_receiveBuffer, 0, data, 0, received);
                }

                if (LogMessage != null)
                {
                    Log (String.Format (ResourceDecoder.ReadStringAt (7628), received, FormatBytes (data, GetVerbose ())));
                }
            }
            catch (ProcessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                CloseConnection (true);

                throw new ProcessException
                (
                    ResourceStrings.MessageText,
                    ErrorDetails.ReceiveFail,
                    ex
                );
            }

            return data;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual void Poll (LinkMode mode)
        {
            PollChecked (mode, true);
        }
        /// <summary>
        /// A missing socket returns false without throwing, even when throwOnError is true. Status
        /// mode only checks liveness and pending errors; Read and Write modes also run Select.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public virtual bool PollChecked (LinkMode mode, bool throwOnError)
        {
            bool result = true;

            if (_socket == null)
            {
                return false;
            }

            try
            {
                // A socket that polls readable but has no bytes available means the peer has
                // closed the connection.
                if (!_socket.Connected || (_socket.Poll (0, SelectMode.SelectRead) && _socket.Available == 0))
                {
                    result = false;

                    if (throwOnError)
                    {
                        throw new ProcessException
                        (
                            ResourceStrings.ErrorHeaderText,
                            ErrorDetails.NotConnected,
                            null
                        );
                    }
                }

                // Catches a pending socket error even when the connection still looks alive.
                if (_socket.Poll (0, SelectMode.SelectError))
                {
                    result = false;

                    if (throwOnError)
                    {
                        throw new ProcessException
                        (
                            ResourceStrings.WarningText,
                            ErrorDetails.Error,
                            null
                        );
                    }
                }

                List<Socket>
                sockets = new List<Socket> (1) { _socket };

                if (mode == LinkMode.Read)
                {
                    // Select removes sockets that are not ready from the list, so an empty list
                    // means not readable within 10 microseconds.
                    Socket.Select (sockets, null, null, 10);

                    if (sockets.Count == 0)
                    {
                        result = false;

                        if (throwOnError)
                        {
                            throw new ProcessException
                            (
                                ResourceStrings.InfoText,
                                ErrorDetails.NotReadable,
                                null
                            );
                        }
                    }
                }
                else if (mode == LinkMode.Write)
                {
                    Socket.Select (null, sockets, null, 10);

                    if (sockets.Count == 0)
                    {
                        result = false;

                        if (throwOnError)
                        {
                            throw new ProcessException
                            (
                                ResourceStrings.HelpText,
                                ErrorDetails.NotWritable,
                                null
                            );
                        }
                    }
                }
            }
            catch
            {
                // Every exception ends up here, including the ProcessExceptions thrown above, so a
                // failed check with throwOnError set always drops the socket. When throwOnError is
                // false, the checks above only set the result, and only real socket exceptions
                // close the connection.
                CloseConnection (true);

                result = false;
                if (throwOnError)
                {
                    throw;
                }
            }
            return result;
        }

        /// <summary>
        /// The socket is read into a local, and a missing socket makes this a no-op, so the
        /// constructor and SetSocket can call it before any socket exists.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public void SetSocketOptionInt (SocketOptionLevel level, SocketOptionName name, int value)
        {
            try
            {
                Socket s = _socket;
                if (s != null)
                {
                    s.SetSocketOption (level, name, value);
                }
            }
            catch (Exception ex)
            {
                throw new ProcessException
                (
                    ResourceStrings.WarningText,
                    ErrorDetails.Error,
                    ex
                );
            }
        }

        /// <summary>
        /// Unlike the int version, there is no null check; with no socket the
        /// NullReferenceException is wrapped as an Error ProcessException.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        public void SetSocketOptionObject (SocketOptionLevel level, SocketOptionName name, object value)
        {
            try
            {
                _socket.SetSocketOption (level, name, value);
            }
            catch (Exception ex)
            {
                throw new ProcessException
                (
                    ResourceStrings.WarningText,
                    ErrorDetails.Error,
                    ex
                );
            }
        }

        /// <summary>
        /// Reads the byte count already buffered by the OS. It throws when there is no socket;
        /// inside Receive that closes the connection and becomes ReceiveFail.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        private bool HasData ()
        {
            return _socket.Available > 0;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        private void Log (string message)
        {
            // Copies the delegate to a local so an unsubscribe between the null check and the call
            // cannot leave it null.
            LogHandler handler = LogMessage;
            if (handler == null)
            {
                return;
            }
            handler (message);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        private void LogError (string message)
        {
            LogHandler handler = ErrorMessage;
            if (handler == null)
            {
                return;
            }
            handler (message);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        private void EnableNoDelay ()
        {
            SetSocketOptionInt (SocketOptionLevel.Tcp, SocketOptionName.NoDelay, 1);
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        private static int LengthOf<T> (T[] items)
        {
            // Treats null as empty, so FormatBytes can take a null receive result.
            return items == null ? 0 : items.Length;
        }

        [MethodImpl (MethodImplOptions.NoInlining)]
        private static string FormatBytes (byte[] data, bool verbose)
        {
            return FormatBytesRange (data, 0, LengthOf<byte> (data), verbose);
        }

        /// <summary>
        /// Writes a count header, then each byte after a separator, using a resource format. When
        /// not verbose and count is over 100, it writes the first 98 bytes, one marker, then the
        /// last two. For example, with count 150 it writes indices 0 to 97, the marker, then 148
        /// and 149.
        /// </summary>
        [MethodImpl (MethodImplOptions.NoInlining)]
        private static string FormatBytesRange (byte[] data, int offset, int count, bool verbose)
        {
            if (data == null)
            {
                return String.Empty;
            }

            if (count == 0)
            {
                return String.Empty;
            }

            StringBuilder builder = new StringBuilder ();
            builder.Append (String.Format (ResourceDecoder.ReadStringAt (7706), count));

            for (int i = offset; i < offset + count; i++)
            {
                if (!verbose && count > 100 && i - offset >= 98 && i - offset <= count - 2)
                {
                    builder.Append (ResourceDecoder.ReadStringAt (7720));
                    // After the jump, i minus offset goes above count minus 2 on the next pass, so
                    // the marker is added only once.
                    i = offset + count - 2;
                }

                builder.Append (ResourceDecoder.ReadStringAt (7732));
                builder.Append (data[i].ToString (ResourceDecoder.ReadStringAt (7738)));
            }

            return builder.ToString ();
        }
    }
}
