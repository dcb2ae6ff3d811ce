using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Syretec.Types.Log;

namespace Syretec.Channels.Nidd
{
    /// <summary>
    /// Carries the module's packages as NIDD data of one SCEF configuration: writing posts a
    /// downlink data delivery, and the uplink notifications of the configuration are read back as
    /// if they came from a serial port.
    /// </summary>
    public class ConcurrentChannel : Channel
    {
        private readonly string _baseUri;
        private readonly string _scsAsId;
        private readonly string _configurationId;
        private readonly INotificationsListenerService _notificationsListenerService;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Read drains the bytes that OnData adds from uplink notifications. OnData runs on the
        /// listener's thread, so every access locks this queue.
        /// </summary>
        private readonly Queue<byte> _received = new Queue<byte>();
        private bool _isOpen;

        public ConcurrentChannel(string baseUri, string scsAsId, string configurationId, string username, string password,
            uint timeoutSec, INotificationsListenerService notificationsListenerService, ILog log)
            : base(log)
        {
            _baseUri = baseUri.TrimEnd('/');
            _scsAsId = scsAsId;
            _configurationId = configurationId;
            _notificationsListenerService = notificationsListenerService;
            _httpClient = new HttpClient();
            // A timeout of 0 keeps HttpClient's default of 100 seconds.
            if (timeoutSec > 0) _httpClient.Timeout = TimeSpan.FromSeconds(timeoutSec);
            // Every request carries Basic credentials: "username:password" encoded as UTF-8, then
            // as base64.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
        }

        public override void Open()
        {
            // Only the last subscriber of a configuration receives its data, so opening takes over
            // the notifications from any earlier channel on the same configuration.
            _notificationsListenerService.Subscribe(_configurationId, OnData);
            _isOpen = true;
        }

        public override void Close()
        {
            _notificationsListenerService.Unsubscribe(_configurationId, OnData);
            _isOpen = false;
        }

        public override bool IsOpen => _isOpen;

        public override void ReOpen()
        {
            // Subscribes again, which makes this channel the receiver. Bytes already queued are
            // kept.
            Close();
            Open();
        }

        public override void Write(byte[] data, int offset, int length)
        {
            // The body is {"data": base64 of the given slice}. The post blocks until the answer
            // arrives or the client timeout expires.
            var body = JsonSerializer.Serialize(new { data = Convert.ToBase64String(data, offset, length) });
            var uri = $"{_baseUri}/{_scsAsId}/configurations/{_configurationId}/downlink-data-deliveries";
            using (var response = _httpClient.PostAsync(uri, new StringContent(body, Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
            {
                // Any status other than success throws, so a rejected delivery never passes as
                // written.
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException($"ConcurrentChannel.Write, {uri}: {(int)response.StatusCode} {response.ReasonPhrase}");
            }
        }

        /// <summary>
        /// Never waits for data. It returns up to length bytes that have already arrived, and may
        /// return 0.
        /// </summary>
        public override int Read(byte[] data, int offset, int length)
        {
            lock (_received)
            {
                int count = 0;
                while (count < length && _received.Count > 0) data[offset + count++] = _received.Dequeue();
                return count;
            }
        }

        public override void PurgeBuffers()
        {
            lock (_received) _received.Clear();
        }

        public override string ChannelInfo => _configurationId;

        private void OnData(byte[] data)
        {
            lock (_received)
                foreach (var b in data) _received.Enqueue(b);
        }
    }
}
