/*
 * Holds two settings classes with defaults. The first configures the client's server port,
 * timeouts, retries and package size, plus handlers for received data, completed commands, the
 * database and logging. The second configures a meter over a channel, by default the optical port,
 * with passwords and a keep-alive interval.
 */
using Syretec.Types.Log;

namespace Syretec.Mercury.LpWan.Client
{
    public class LpWanClientParams
    {
        public ushort UdpServerPort = 20000;
        public ushort CommandTimeout = 1440;
        public ushort AnswerTimeout = 3;
        public byte CountTrySend = 3;
        public ushort MaxPackageSize = 100;

        public IReceiveData ReceiveData;
        public ICommandComplete CommandComplete;
        public IDatabase Database;
        public ILog Log;
    }

    public class LpWanConfigParams
    {
        public Syretec.Channels.Channel Channel;
        public IClientConfigCallback ConfigCallback;
        public ILog Log;

        public LpWanConfigMode Mode = LpWanConfigMode.OpticalPort;
        public string PasswordDecrypt = string.Empty;
        public string PasswordWrite = string.Empty;
        public ushort AnswerTimeout = 5;
        public byte CountTrySend = 2;
        public ushort MaxPackageSize = 100;

        public byte KeepAliveInterval = 10;
    }
}
