/*
 * Holds the settings for a configuration emulator: the callback, the config parameters, the error,
 * result and answer as text or bytes, a log, the mode and the connect and command times.
 */
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Languages;

namespace Syretec.Mercury.LpWan.Client
{
    public class LpWanConfigEmulatorParams
    {
        public IClientConfigCallback ConfigCallback;
        public ConfigParams[] ConfigParams;
        public LocalizedText ErrorString;
        public LocalizedText ResultString;
        public string AnswerString;
        public byte[] AnswerBytes;
        public Syretec.Types.Log.ILog Log;

        public LpWanConfigMode Mode = LpWanConfigMode.OpticalPort;
        public int ConnectTime = 5;
        public int CommandTime = 3;
    }

}
