/*
 * Carries the outcome of an IClientConfig operation between threads. The properties mirror the
 * arguments of the IClientConfigCallback methods, such as the result flag, error and result texts,
 * configuration entries, modem answer, firmware progress and TCP connect state. The
 * ManualResetEvent fields give one signal per operation, plus one for a lost connection.
 */
using Syretec.Languages;
using Syretec.Mercury.LpWan.Protocol;
using System.Threading;

namespace Syretec.Mercury.LpWan.Client
{
    public class ClientConfigCallbackParams
    {
        #region PROPS

        /// <summary>
        /// Success flag for the last completed operation; it pairs with ErrorString, as in every
        /// callback signature.
        /// </summary>
        public bool Result
        { get; set; }
        public LocalizedText ErrorString
        { get; set; }
        public string DeviceSerialNumber
        { get; set; }
        public Protocol.ConfigParams[] ConfigParams
        { get; set; }
        public LocalizedText ResultString
        { get; set; }
        public string AnswerString
        { get; set; }
        public byte[] AnswerBytes
        { get; set; }
        public FirmwareReceiveParams ReceiveParams
        { get; set; }
        public ConnectParams ConnectParams
        { get; set; }
        public ConnectState ConnectState
        { get; set; }

        #endregion PROPS

        #region EVENTS

        /// <summary>
        /// Each event starts unsignaled. Once Set, it releases every waiter and stays signaled
        /// until Reset, so a wait reused for a second operation of the same kind needs a Reset
        /// first. The fields are readonly, so a waiting thread always holds the same instance the
        /// signaling side sets.
        /// </summary>
        public readonly ManualResetEvent ConnectEvent = new ManualResetEvent(false);
        public readonly ManualResetEvent DisconnectEvent = new ManualResetEvent(false);
        public readonly ManualResetEvent ConnectLostEvent = new ManualResetEvent(false);
        public readonly ManualResetEvent RebootEvent = new ManualResetEvent(false);
        public readonly ManualResetEvent ReadConfigEvent = new ManualResetEvent(false);
        public readonly ManualResetEvent WriteConfigEvent = new ManualResetEvent(false);
        public readonly ManualResetEvent SendModemCommandEvent = new ManualResetEvent(false);
        public readonly ManualResetEvent SendMeterCommandEvent = new ManualResetEvent(false);
        public readonly ManualResetEvent WriteFirmwareEvent = new ManualResetEvent(false);
        public readonly ManualResetEvent SetTcpConnectEvent = new ManualResetEvent(false);

        #endregion EVENTS
    }
}
