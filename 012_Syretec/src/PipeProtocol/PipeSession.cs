/*
 * Splits a byte stream on a SocketConnection into typed packets and builds packets for sending.
 * Control packets are one byte; data packets add a two-byte big-endian length and a payload. Write
 * builds each outgoing packet in a shared buffer. Incoming bytes pile up in _stream through
 * ReadAtLeast until ReadPacket can parse a whole packet. Check uses two stopwatches to send
 * keep-alives and to close an idle link. A failed send or parse closes and disposes the
 * connection, nulls the caller's reference, clears buffered input and invokes the closed handler.
 */
using System;
using System.Diagnostics;
using ByteCountCallbacks;
using Delegates;
using Diagnostics;
using R2Protocols;
using Resources;
using SocketTransport;

namespace PipeProtocol
{
    internal class PipeSession : IR2Protocol, IDisposable
    {
        /// <summary>
        /// Each value is the first byte of a packet on the wire; a zero lead byte parses as
        /// Unknown, for which ReadPacket returns null and leaves the buffered bytes in place.
        /// </summary>
        private enum PacketType : int
        {
            Unknown = 0,
            DataPacket = 0x81,
            KeepAlive = 0x82,
            OpenPipe = 0x83,
            ClosePipe = 0x84,
            ReadyForCheck = 0x85,
            CheckData = 0x86,
            CheckDataReply = 0x87,
        }

        private string _name;

        /// <summary>
        /// Receive accumulator; only its first _streamLength bytes are valid, and ReadAtLeast swaps
        /// in a larger array when a chunk would not fit.
        /// </summary>
        private byte[] _stream;
        /// <summary>
        /// Send buffer reused by every Write; its 2048 bytes hold the type byte, two length bytes
        /// and a 1024-byte piece from SendData.
        /// </summary>
        private readonly byte[] _buff;
        private readonly byte[] _outBuff;
        private int _streamLength;

        /// <summary>
        /// Time since the last successful send; Check sends KeepAlive once this reaches 60000 ms.
        /// </summary>
        private readonly Stopwatch _keepAliveTimer;
        /// <summary>
        /// Time since the last received KeepAlive, DataPacket or CheckData; it runs only after
        /// Reset or a first such packet, and Check closes the link at 300000 ms.
        /// </summary>
        private readonly Stopwatch _scanTimer;

        private R2ProtocolHandler _closed;
        private ByteCountCallback _dataWritten;
        private ByteCountCallback _dataReceived;

        public PipeSession(string name)
        {
            _stream = new byte[2048];
            _buff = new byte[2048];
            _outBuff = new byte[50];
            _keepAliveTimer = new Stopwatch();
            _scanTimer = new Stopwatch();

            _name = name;
        }

        public override string ToString()
        {
            // Stores an empty string when no name was given, so later calls return the same
            // instance.
            return _name ?? (_name = string.Empty);
        }

        public void NotifyReadyForCheck(ref SocketConnection connection)
        {
            Write(ref connection, PacketType.ReadyForCheck);
        }

        void IR2Protocol.Check(ref SocketConnection connection)
        {
            // After a timeout close the caller's reference is null, so later calls return at once.
            if (connection == null) return;
            // Write restarts this timer itself on success; the restart here also covers a failed
            // send.
            if (_keepAliveTimer.ElapsedMilliseconds >= 60000)
            {
                Write(ref connection, PacketType.KeepAlive);
                _keepAliveTimer.Restart();
            }
            try
            {
                // Five minutes without inbound traffic from the peer counts as a dead link.
                if (_scanTimer.ElapsedMilliseconds >= 300000)
                {
                    if (Logger2.Enabled)
                        Logger2.Log(ResourceDecoder.ReadStringAt(12032), new object[] { this });

                    connection.CloseConnection(true);
                    connection.Dispose();
                    connection = null;
                    _streamLength = 0;
                    _closed?.Invoke(this);
                }
            }
            catch { }
        }

        void IR2Protocol.ReceiveFrame(ref SocketConnection connection)
        {
            Write(ref connection, PacketType.OpenPipe);
        }

        void IR2Protocol.ProcessClient(ref SocketConnection connection)
        {
            Write(ref connection, PacketType.ClosePipe);
        }

        /// <summary>
        /// Returns one DataPacket payload, or null when no whole packet is buffered yet, when the
        /// packet was a keep-alive or check, or when the connection failed.
        /// </summary>
        byte[] IR2Protocol.ReadData(ref SocketConnection connection)
        {
            PacketType id;
            try
            {
                return ReadPacket(connection, ref _stream, ref _streamLength, out id);
            }
            catch (Exception e)
            {
                if (Logger2.Enabled)
                    Logger2.Log(ResourceDecoder.ReadStringAt(9982) + e, new object[] { this });

                try
                {
                    connection.CloseConnection(true);
                    connection.Dispose();
                    connection = null;
                }
                catch
                {
                }
                // Dropping buffered bytes keeps a partial frame from the dead connection from
                // being parsed as the start of the next one.
                _streamLength = 0;
                _closed?.Invoke(this);
                return null;
            }
        }

        void IR2Protocol.Reset()
        {
            _keepAliveTimer.Restart();
            _scanTimer.Restart();
        }

        void IR2Protocol.SubscribeReceivedByteCount(ByteCountCallback dataReceived)
        {
            _dataReceived = dataReceived;
        }

        void IR2Protocol.SubscribeByteCount(ByteCountCallback dataWritten)
        {
            _dataWritten = dataWritten;
        }

        void IR2Protocol.AddFrameHandler(R2ProtocolHandler closed)
        {
            _closed = closed;
        }

        /// <summary>
        /// Example: 2500 bytes go out as pieces of 1024, 1024 and 452. An empty array still sends
        /// one DataPacket of length 0, because the end check comes after the first write. The loop
        /// stops early when a Write fails, since the connection is then gone.
        /// </summary>
        void IR2Protocol.SendData(ref SocketConnection connection, byte[] data)
        {
            var pos = 0;
            var dataLength = 1024;
            while (true)
            {
                if (data.Length - pos <= 1024)
                    dataLength = data.Length - pos;
                else
                    dataLength = 1024;

                if (!Write(ref connection, PacketType.DataPacket, data, pos, dataLength))
                    break;

                pos += dataLength;
                if (pos >= data.Length) break;
            }
        }

        void IDisposable.Dispose()
        {
            _closed = null;
            _dataWritten = null;
            _dataReceived = null;
        }

        /// <summary>
        /// Returns false if nothing was sent. Control types are a single byte; others carry a
        /// length written high byte first, so 452 becomes 0x01 0xC4.
        /// </summary>
        private bool Write(ref SocketConnection connection, PacketType typeId, byte[] data = null,
            int pos = 0, int length = 0)
        {
            if (connection == null) return false;
            var i = 0;
            switch (typeId)
            {
                case PacketType.KeepAlive:
                case PacketType.OpenPipe:
                case PacketType.ClosePipe:
                case PacketType.ReadyForCheck:
                    {
                        _buff[i++] = (byte)typeId;
                        break;
                    }
                default:
                    {
                        _buff[i++] = (byte)typeId;
                        _buff[i++] = (byte)(length >> 8);
                        _buff[i++] = (byte)(length & 0xff);
                        Buffer.BlockCopy(data, pos, _buff, i, length);
                        i += length;
                        break;
                    }
            }

            try
            {
                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(12134),
                        new object[] { this, i, BitConverter.ToString(_buff, 0, i) });
                }

                connection.SendSegment(_buff, 0, i);
                _dataWritten?.Invoke(this, i);
                // A successful send counts as activity, so keep-alives go out only on an otherwise
                // idle link.
                _keepAliveTimer.Restart();
                return true;
            }
            catch (Exception e)
            {
                if (Logger2.Enabled)
                {
                    Logger2.Log(ResourceDecoder.ReadStringAt(12180) + typeId + ResourceDecoder.ReadStringAt(12242) + e,
                        new object[] { this });
                }

                try
                {
                    connection.CloseConnection(true);
                    connection.Dispose();
                    connection = null;
                }
                catch { }
                _streamLength = 0;
                _closed?.Invoke(this);
                return false;
            }
        }

        /// <summary>
        /// Parses at most one packet from the front of buffer and reads more from the socket when
        /// needed. It returns null without consuming anything while the packet is incomplete, so
        /// the next call retries from the same bytes.
        /// </summary>
        private byte[] ReadPacket(SocketConnection connection, ref byte[] buffer, ref int dataReceived, out PacketType packetType)
        {
            byte[] result = null;
            int dataLength;
            packetType = PacketType.Unknown;
            if (!ReadAtLeast(connection, ref buffer, 1, ref dataReceived))
                return null;

            packetType = (PacketType)buffer[0];
            switch (packetType)
            {
                case PacketType.Unknown:
                    return null;
                case PacketType.KeepAlive:
                    {
                        if (Logger2.Enabled)
                            Logger2.Log(ResourceDecoder.ReadStringAt(12250), new object[] { this });
                        dataLength = 1;
                        _scanTimer.Restart();
                        break;
                    }
                case PacketType.DataPacket:
                case PacketType.CheckData:
                    {
                        if (!ReadAtLeast(connection, ref buffer, 3, ref dataReceived))
                            return null;
                        // Big-endian length, so a payload is at most 65535 bytes; bytes 0x04 0x00
                        // give 1024.
                        dataLength = (buffer[1] << 8) | buffer[2];
                        if (!ReadAtLeast(connection, ref buffer, 3 + dataLength, ref dataReceived))
                            return null;
                        result = new byte[dataLength];
                        Buffer.BlockCopy(buffer, 3, result, 0, dataLength);
                        // Whole frame size including the header, used below to drop the frame from
                        // the buffer.
                        dataLength += 3;
                        _scanTimer.Restart();
                        // Check data is echoed to the peer as CheckDataReply and not handed to the
                        // caller.
                        if (packetType == PacketType.CheckData)
                        {
                            if (Logger2.Enabled)
                                Logger2.Log(ResourceDecoder.ReadStringAt(12302), new object[] { this });
                            Write(ref connection, PacketType.CheckDataReply, result, 0, result.Length);
                            result = null;
                        }
                        break;
                    }
                default:
                    // An unknown type byte throws, and ReadData turns that into a connection
                    // close.
                    throw new Exception(ResourceDecoder.ReadStringAt(12392) + ((int)packetType).ToString());
            }

            // Moves any bytes of the next packet to the front; 1030 buffered bytes and a 1027-byte
            // frame leave 3 bytes at index 0.
            dataReceived -= dataLength;
            Buffer.BlockCopy(buffer, dataLength, buffer, 0, dataReceived);
            return result;
        }

        /// <summary>
        /// Returns true at once if enough bytes are buffered. Otherwise it makes exactly one
        /// Receive call and reports whether the total now reaches dataLength, so a large packet may
        /// take several ReadData calls. A null chunk leaves the buffer unchanged.
        /// </summary>
        private bool ReadAtLeast(SocketConnection connection, ref byte[] buffer, int dataLength, ref int dataReceived)
        {
            if (dataReceived >= dataLength)
                return true;

            var chunk = connection.Receive(5, false);
            if (chunk == null)
                return false;

            _dataReceived?.Invoke(this, chunk.Length);
            if (Logger2.Enabled)
            {
                Logger2.Log(ResourceDecoder.ReadStringAt(12428),
                    new object[] { this, chunk.Length, BitConverter.ToString(chunk) });
            }
            // Grows to exactly the needed size and copies over the bytes already held.
            if (chunk.Length + dataReceived > buffer.Length)
            {
                var tmp = new byte[chunk.Length + dataReceived];
                Buffer.BlockCopy(buffer, 0, tmp, 0, buffer.Length);
                buffer = tmp;
            }
            Buffer.BlockCopy(chunk, 0, buffer, dataReceived, chunk.Length);
            dataReceived += chunk.Length;
            return dataReceived >= dataLength;
        }
    }
}
