/*
 * Connection settings shaped like DirectChannel, but with CountTryConnect and ConnectionTime
 * instead of ChannelNumber and ConnectTimeout.
 */
namespace Syretec.Mercury.LpWan.Protocol
{
	/// <summary>
	/// Параметры подключения проводами
	/// </summary>
	public struct ConnectParams
	{
		public string Address;
		public ushort TcpPort;
		public byte CountTryConnect;
		public ushort ConnectionTime;
		public ushort IdleTimeout;
		public byte SerialPortNumber;
	}
}
