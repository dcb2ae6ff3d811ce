/*
 * Wraps a socket connection as an IR2Protocol that only moves raw bytes, logs them and reports
 * when the link is dropped. In multipeer mode, activity is measured by a stopwatch that Reset and
 * each non-null read restart, and Check drops the connection once 300000 ms pass without a
 * restart; otherwise Check polls the link status. Each failure path in Check, ReadData and
 * SendData closes and disposes the connection, nulls the caller's reference through ref, then
 * calls the handler set by AddFrameHandler. Byte counts go to the callbacks set by the two
 * Subscribe methods, and Dispose clears all three delegates.
 */
using System;
using System.Diagnostics;
using Bootstrap;
using ByteCountCallbacks;
using Delegates;
using Diagnostics;
using R2Protocols;
using Resources;
using SocketTransport;

namespace Network.Watchdog {
    internal class ConnectionWatchdog : IR2Protocol, IDisposable {
        /// <summary>
        /// Событие перерывания соединения.
        /// </summary>
        private R2ProtocolHandler disconnectHandler;
        /// <summary>
        /// Обратный вызов счётчика отправленных байтов.
        /// </summary>
        private ByteCountCallback sentCallback;
        /// <summary>
        /// Обратный вызов счётчика принятых байтов.
        /// </summary>
        private ByteCountCallback receivedCallback;
        /// <summary>
        /// Строковое представление.
        /// </summary>
        private string name;
        /// <summary>
        /// Флаг режима подключения.
        /// </summary>
        private readonly bool multipeer;
        /// <summary>
        /// Таймер таймаута.
        /// </summary>
        private readonly Stopwatch idleTimer;

        /// <summary>
        /// Коструктор
        /// </summary>
        /// <param name="name">Идентификатор подключения</param>
        /// <param name="multipeer">Признак режима работы</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ConnectionWatchdog(string name, bool multipeer) {
            Bootstrapper.Touch();
            // The stopwatch starts stopped, so its elapsed time stays 0 until Reset or a read
            // restarts it, and until then Check cannot reach its 300000 ms limit.
            idleTimer = new Stopwatch();
            this.name = name;
            this.multipeer = multipeer;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string ToString() => name ?? (name = "");
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void IDisposable.Dispose() {
            disconnectHandler = null;
            receivedCallback = null;
            sentCallback = null;
        }

        /// <summary>
        /// Выполнить проверку сетевого подключения.
        /// </summary>
        /// <param name="connection">Контекст операции.</param>
        void IR2Protocol.Check(ref SocketConnection connection) {
            // A null reference, such as one cleared by an earlier failure here, ends the check
            // without calling the handler.
            if (connection == null) {
                return;
            }
            if (multipeer) {
                // 300000 ms is five minutes; at 299999 ms elapsed the check returns, and at 300000
                // ms the connection is closed.
                if (idleTimer.ElapsedMilliseconds < 300000) {
                    return;
                }
                if (Logger2.Enabled) {
                    Logger2.Log(ResourceDecoder.ReadStringAt(10026), this, 300000);
                }
                try {
                    // Close and dispose share one try with an empty catch, so the handler is still
                    // called if either throws; if CloseConnection throws, Dispose is skipped and
                    // the reference is not nulled.
                    connection.CloseConnection(true);
                    connection.Dispose();
                    connection = null;
                } catch { }
                // The handler receives this watchdog, not the connection, whose variable may
                // already be null.
                disconnectHandler?.Invoke(this);
                return;
            }
            try {
                // In single-peer mode a status poll is the only liveness test; a poll that returns
                // normally leaves the connection open, and any exception counts as a lost link.
                connection.Poll(LinkMode.Status);
            } catch {
                if (Logger2.Enabled) Logger2.Log(ResourceDecoder.ReadStringAt(10132), this);
                try {
                    connection.CloseConnection(true);
                    connection.Dispose();
                    connection = null;
                } catch { }
                disconnectHandler?.Invoke(this);
            }
        }
        /// <summary>
        /// Получить кадр.
        /// </summary>
        /// <param name="connection">Контекст операции.</param>
        void IR2Protocol.ReceiveFrame(ref SocketConnection connection) {

        }
        /// <summary>
        /// Передать кадр.
        /// </summary>
        /// <param name="connection">Контекст операции.</param>
        void IR2Protocol.ProcessClient(ref SocketConnection connection) {

        }
        /// <summary>
        /// Прочитать байты.
        /// </summary>
        /// <param name="connection">Контекст операции.</param>
        /// <returns>Прочитанные байты или null.</returns>
        byte[] IR2Protocol.ReadData(ref SocketConnection connection) {
            byte[] data = null;
            try {
                data = connection.Receive(5, false);
                // A null result means nothing arrived; the timer and the counter are left alone
                // and null is returned.
                if (data != null) {
                    if (Logger2.Enabled) {
                        // Logs the byte count, a hyphenated hex dump such as "01-0A-FF" and an
                        // ASCII rendering of the same bytes.
                        Logger2.Log(ResourceDecoder.ReadStringAt(10218), this, data.Length, BitConverter.ToString(data), System.Text.Encoding.ASCII.GetString(data, 0, data.Length));
                    }
                    if (multipeer) {
                        // Only received data counts as activity; sends never restart the timer, so
                        // a peer that is only written to still times out in Check.
                        idleTimer.Restart();
                    }
                    receivedCallback?.Invoke(this, data.Length);
                }
            } catch (Exception ex) {
                // Exceptions from logging or from the received-byte callback also land here and
                // drop the connection.
                if (Logger2.Enabled) Logger2.Log(ResourceDecoder.ReadStringAt(9982) + ex, this);
                try {
                    connection.CloseConnection(true);
                    connection.Dispose();
                    connection = null;
                } catch { }

                disconnectHandler?.Invoke(this);
            }
            // If Receive succeeded but a later step threw, the received bytes are still returned
            // although the connection was closed.
            return data;
        }
        /// <summary>
        /// Перезапустить.
        /// </summary>
        void IR2Protocol.Reset() {
            // Outside multipeer mode the timer stays stopped.
            if (multipeer) {
                idleTimer.Restart();
            }
        }
        /// <summary>
        /// Установить метод обратного вызова для принятых байтов.
        /// </summary>
        /// <param name="callback">Метод обратного вызова.</param>
        void IR2Protocol.SubscribeReceivedByteCount(ByteCountCallback callback) {
            // Each subscribe replaces the previous callback, and passing null turns the
            // notification off.
            receivedCallback = callback;
        }
        /// <summary>
        /// Установить метод обратного вызоав.
        /// </summary>
        void IR2Protocol.SubscribeByteCount(ByteCountCallback callback) {
            // Sent bytes are counted only after Send returns without throwing.
            sentCallback = callback;
        }
        /// <summary>
        /// Установить метод обратного вызоав.
        /// </summary>
        void IR2Protocol.AddFrameHandler(R2ProtocolHandler handler) {
            // This handler is called only after a timeout or a failure closes the connection, and
            // a later call replaces it.
            disconnectHandler = handler;
        }

        /// <summary>
        /// Записать байты.
        /// </summary>
        /// <param name="connection">Контекст операции.</param>
        void IR2Protocol.SendData(ref SocketConnection connection, byte[] data) {
            try {
                if (Logger2.Enabled) {
                    Logger2.Log(ResourceDecoder.ReadStringAt(10266), this, data.Length, BitConverter.ToString(data), System.Text.Encoding.ASCII.GetString(data, 0, data.Length));
                }
                connection.Send(data);
                sentCallback?.Invoke(this, data.Length);
            } catch (Exception ex) {
                if (Logger2.Enabled) {
                    Logger2.Log(ResourceDecoder.ReadStringAt(9880) + ex, this);
                }
                try {
                    connection.CloseConnection(true);
                    connection.Dispose();
                    connection = null;
                } catch { }

                // Same close-then-notify sequence as ReadData; afterwards the caller's variable is
                // null if close and dispose both succeeded.
                disconnectHandler?.Invoke(this);
            }
        }
    }
}
