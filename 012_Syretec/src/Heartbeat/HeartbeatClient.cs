/*
 * Keeps a socket connection alive by sending a fixed heartbeat request after 30 s without a send,
 * and dropping the connection after 180 s without received data. Check drives the timing. SendData
 * writes bytes, but while a heartbeat reply is outstanding it first polls ReadData for up to 15 s.
 * ReadData removes heartbeat replies from incoming bytes and returns the rest. On a failure the
 * connection is closed, the caller's reference is set to null and the registered handler is
 * invoked.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ByteCountCallbacks;
using Delegates;
using Diagnostics;
using R2Protocols;
using Resources;
using SocketTransport;

namespace Heartbeat
{
	internal class HeartbeatClient : IR2Protocol, IDisposable
	{
		private R2ProtocolHandler handler;
		private ByteCountCallback sentBytesCallback;
		private ByteCountCallback receivedBytesCallback;
		private string name;
		/// <summary>
		/// Time since the last received data of any kind, not only heartbeat replies; Check closes
		/// the connection once it reaches 180000 ms.
		/// </summary>
		private readonly Stopwatch receiveTimer;
		/// <summary>
		/// Time since the last successful send; Check sends a heartbeat request once it reaches
		/// 30000 ms and no reply is outstanding.
		/// </summary>
		private readonly Stopwatch sendTimer;
		private readonly Stopwatch waitTimer;
		/// <summary>
		/// Set after Check sends a request and cleared by a matching reply in ReadData or by Reset;
		/// while it is set, Check sends no further request and SendData waits.
		/// </summary>
		private bool awaitingResponse;
		private readonly byte[] heartbeatRequest;
		private readonly byte[] heartbeatResponse;
		/// <summary>
		/// Bytes returned by ReadData during the wait in SendData, held so the next ReadData call
		/// returns them ahead of newly received bytes.
		/// </summary>
		private byte[] pendingData;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public HeartbeatClient(string name)
		{
			// The stopwatches start stopped, so their elapsed time stays 0 and Check takes no
			// action until Reset starts them.
			this.receiveTimer = new Stopwatch();
			this.sendTimer = new Stopwatch();
			this.waitTimer = new Stopwatch();
			this.heartbeatRequest = new byte[]
			{
				126,
				126,
				126,
				126,
				126,
				126,
				126,
				126,
				8,
				0,
				0,
				0,
				0,
				0,
				0,
				0
			};
			// ReadData removes each occurrence of this 16-byte pattern from received data; the
			// pattern is never sent.
			this.heartbeatResponse = new byte[]
			{
				126,
				126,
				126,
				126,
				126,
				126,
				126,
				126,
				10,
				0,
				0,
				0,
				0,
				0,
				0,
				0
			};
			this.name = name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			// A null name is replaced with an empty string on the first call, so later calls and
			// log lines get "" rather than null.
			string text = this.name;
			if (text == null)
			{
				this.name = text = "";
			}
			return text;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IR2Protocol.Check(ref SocketConnection connection)
		{
			if (connection == null)
			{
				return;
			}
			// SendData restarts sendTimer on success, so the next request is due 30 s later;
			// awaitingResponse is still false here, so SendData does not wait.
			if (!this.awaitingResponse && this.sendTimer.ElapsedMilliseconds >= 30000L)
			{
				if (Logger2.Enabled)
				{
					Logger2.Log(ResourceDecoder.ReadStringAt(12468), new object[]
					{
						this
					});
				}
				((IR2Protocol)this).SendData(ref connection, this.heartbeatRequest);
				// A failed send leaves the reference null, and the connection has already been
				// closed and the handler invoked.
				if (connection == null)
				{
					return;
				}
				this.awaitingResponse = true;
			}
			if (this.receiveTimer.ElapsedMilliseconds < 180000L)
			{
				return;
			}
			if (Logger2.Enabled)
			{
				Logger2.Log(ResourceDecoder.ReadStringAt(9724) + 180000.ToString() + ResourceDecoder.ReadStringAt(12934), new object[]
				{
					this
				});
			}
			try
			{
				connection.CloseConnection(true);
				connection.Dispose();
				connection = null;
			}
			catch
			{
			}
			// Copying the handler to a local first means the field being cleared between the check
			// and the call cannot lead to a call on null.
			R2ProtocolHandler current = this.handler;
			if (current != null)
			{
				current.Invoke(this);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IDisposable.Dispose()
		{
			this.handler = null;
			this.sentBytesCallback = null;
			this.receivedBytesCallback = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IR2Protocol.ReceiveFrame(ref SocketConnection connection)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IR2Protocol.ProcessClient(ref SocketConnection connection)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		byte[] IR2Protocol.ReadData(ref SocketConnection connection)
		{
			byte[] data = null;
			try
			{
				data = connection.Receive(5, false);
				if (data != null)
				{
					if (Logger2.Enabled)
					{
						Logger2.Log(ResourceDecoder.ReadStringAt(12508), new object[]
						{
							this,
							data.Length,
							BitConverter.ToString(data)
						});
					}
					this.receiveTimer.Restart();
					ByteCountCallback received = this.receivedBytesCallback;
					if (received != null)
					{
						received.Invoke(this, data.Length);
					}
					// matched counts how many leading bytes of heartbeatResponse the bytes ending
					// at i have matched so far.
					int matched = 0;
					for (int i = 0; i < data.Length; i++)
					{
						if (data[i] != this.heartbeatResponse[matched])
						{
							// A mismatch restarts the match at the byte after the one it began on.
							i -= matched;
							matched = 0;
							continue;
						}
						if (++matched < this.heartbeatResponse.Length)
						{
							continue;
						}
						this.receiveTimer.Restart();
						if (Logger2.Enabled)
						{
							Logger2.Log(ResourceDecoder.ReadStringAt(12944), new object[]
							{
								this
							});
						}
						this.awaitingResponse = false;
						// A read holding exactly one reply leaves nothing, so null is returned
						// unless pendingData holds bytes.
						if (data.Length == this.heartbeatResponse.Length)
						{
							data = null;
							break;
						}
						// i equal to 15 means the reply began at index 0, so only the bytes after
						// it are kept.
						if (i == this.heartbeatResponse.Length - 1)
						{
							byte[] tail = new byte[data.Length - i - 1];
							Buffer.BlockCopy(data, i + 1, tail, 0, tail.Length);
							data = tail;
						}
						else
						{
							// Otherwise the bytes before and after the reply are joined: 20 bytes
							// with a reply at 2..17 (i = 17) give a 4-byte array of bytes 0..1
							// followed by 18..19.
							byte[] rest = new byte[data.Length - this.heartbeatResponse.Length];
							Buffer.BlockCopy(data, 0, rest, 0, i + 1 - this.heartbeatResponse.Length);
							Buffer.BlockCopy(data, i + 1, rest, i + 1 - this.heartbeatResponse.Length, data.Length - i - 1);
							data = rest;
						}
						// The scan goes on over the shortened array with the count cleared, so
						// further replies in the same read are removed as well.
						i = 0;
						matched = 0;
					}
				}
			}
			catch (Exception ex)
			{
				if (Logger2.Enabled)
				{
					Logger2.Log(ResourceDecoder.ReadStringAt(9982) + ex, new object[]
					{
						this
					});
				}
				try
				{
					connection.CloseConnection(true);
					connection.Dispose();
					connection = null;
				}
				catch
				{
				}
				if (this.handler != null)
				{
					this.handler.Invoke(this);
				}
			}
			if (this.pendingData != null)
			{
				// Payload read while a send waited for a heartbeat reply comes first.
				data = data == null ? this.pendingData : this.pendingData.Concat(data).ToArray();
				this.pendingData = null;
			}
			return data;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IR2Protocol.Reset()
		{
			this.receiveTimer.Restart();
			this.sendTimer.Restart();
			this.awaitingResponse = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IR2Protocol.SubscribeReceivedByteCount(ByteCountCallback callback)
		{
			this.receivedBytesCallback = callback;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IR2Protocol.SubscribeByteCount(ByteCountCallback callback)
		{
			this.sentBytesCallback = callback;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IR2Protocol.AddFrameHandler(R2ProtocolHandler handler)
		{
			this.handler = handler;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IR2Protocol.SendData(ref SocketConnection connection, byte[] data)
		{
			try
			{
				if (this.awaitingResponse)
				{
					if (Logger2.Enabled)
					{
						Logger2.Log(ResourceDecoder.ReadStringAt(12594), new object[]
						{
							this
						});
					}
					this.waitTimer.Restart();
					// Waits up to 15 s for the outstanding heartbeat reply before sending. Any
					// payload read here is kept for the next ReadData, and if no reply comes the
					// send still goes ahead.
					while (this.awaitingResponse && this.waitTimer.ElapsedMilliseconds < 15000L)
					{
						// Each ReadData call folds the earlier pendingData into its result before
						// it is stored back here, so payload from several polls accumulates in
						// arrival order.
						this.pendingData = ((IR2Protocol)this).ReadData(ref connection);
						if (connection == null)
						{
							return;
						}
						Thread.Sleep(10);
					}
				}
				if (Logger2.Enabled)
				{
					Logger2.Log(ResourceDecoder.ReadStringAt(12744), new object[]
					{
						this,
						data.Length,
						BitConverter.ToString(data)
					});
				}
				connection.Send(data);
				this.sendTimer.Restart();
				ByteCountCallback sent = this.sentBytesCallback;
				if (sent != null)
				{
					sent.Invoke(this, data.Length);
				}
			}
			catch (Exception ex)
			{
				if (Logger2.Enabled)
				{
					Logger2.Log(ResourceDecoder.ReadStringAt(9880) + ex, new object[]
					{
						this
					});
				}
				try
				{
					connection.CloseConnection(true);
					connection.Dispose();
					connection = null;
				}
				catch
				{
				}
				R2ProtocolHandler current = this.handler;
				if (current != null)
				{
					current.Invoke(this);
				}
			}
		}
	}
}
