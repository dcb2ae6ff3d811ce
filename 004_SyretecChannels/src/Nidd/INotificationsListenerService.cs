using System;
using System.Threading.Tasks;

namespace Syretec.Channels.Nidd
{
    /// <summary>
    /// Listens on the notification URI(s) given to the operator's SCEF and hands the uplink data of
    /// each NIDD notification to the subscriber of its configuration.
    /// </summary>
    public interface INotificationsListenerService
    {
        Task StartListenerAsync(string[] uris);
        void StopListener();
        void Subscribe(string configurationId, Action<byte[]> onData);
        void Unsubscribe(string configurationId, Action<byte[]> onData);
        void UnsubscribeAll();
    }
}
