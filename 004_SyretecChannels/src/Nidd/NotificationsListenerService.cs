using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Syretec.Types.Log;

namespace Syretec.Channels.Nidd
{
    /// <summary>
    /// An HTTP listener for the SCEF's uplink notifications (3GPP NiddUplinkDataNotification:
    /// "niddConfiguration" is the link of the configuration, "data" the bytes in base64).
    /// </summary>
    public class NotificationsListenerService : INotificationsListenerService, IDisposable
    {
        /// <summary>The subscribers of each configuration, the one that came last receives.</summary>
        private readonly Dictionary<string, List<Action<byte[]>>> _subscribers = new Dictionary<string, List<Action<byte[]>>>();
        /// <summary>
        /// Guards _listener only. The subscriber table has its own lock.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ILog _log;
        private HttpListener _listener;

        public NotificationsListenerService(ILog log = null)
        {
            _log = log;
        }

        public Task StartListenerAsync(string[] uris)
        {
            lock (_lock)
            {
                var prefixes = uris.Select(ToPrefix).ToArray();
                // A listener already serving the same addresses is kept.
                if (_listener != null && _listener.IsListening && prefixes.All(_listener.Prefixes.Contains))
                    return Task.CompletedTask;
                // Any other listener is closed first. Its Listen loop ends when GetContextAsync
                // fails.
                StopListener();
                _listener = new HttpListener();
                foreach (var prefix in prefixes) _listener.Prefixes.Add(prefix);
                _listener.Start();
                // The loop keeps its own reference, so it watches the listener it was started for
                // even after _listener is replaced.
                var listener = _listener;
                // Not awaited: the returned task completes once listening starts, not when it
                // stops.
                Task.Run(() => Listen(listener));
            }
            return Task.CompletedTask;
        }

        public void StopListener()
        {
            lock (_lock)
            {
                if (_listener == null) return;
                try { _listener.Close(); } catch (ObjectDisposedException) { }
                _listener = null;
            }
        }

        public void Subscribe(string configurationId, Action<byte[]> onData)
        {
            lock (_subscribers)
            {
                // Removing before adding moves a repeated delegate to the end, making it the
                // receiver, and never lists it twice.
                if (!_subscribers.TryGetValue(configurationId, out var list)) _subscribers[configurationId] = list = new List<Action<byte[]>>();
                list.Remove(onData);
                list.Add(onData);
            }
        }

        public void Unsubscribe(string configurationId, Action<byte[]> onData)
        {
            lock (_subscribers)
            {
                if (!_subscribers.TryGetValue(configurationId, out var list)) return;
                list.Remove(onData);
                // Empty lists are dropped, so Handle always finds a last element.
                if (list.Count == 0) _subscribers.Remove(configurationId);
            }
        }

        public void UnsubscribeAll()
        {
            lock (_subscribers) _subscribers.Clear();
        }

        public void Dispose()
        {
            StopListener();
        }

        private static string ToPrefix(string uri)
        {
            var u = new Uri(uri);
            var path = u.AbsolutePath.EndsWith("/") ? u.AbsolutePath : u.AbsolutePath + "/";
            return $"{u.Scheme}://{u.Host}:{u.Port}{path}";
        }

        private async Task Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener makes this throw, which ends the loop without logging.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream)) body = await reader.ReadToEndAsync();
                    Handle(body);
                    // An empty 204 answer. A body that fails to parse or has no
                    // "niddConfiguration" gets 400.
                    context.Response.StatusCode = (int)HttpStatusCode.NoContent;
                }
                catch (Exception ex)
                {
                    _log?.LogException(ex, "NotificationsListenerService.Listen");
                    context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                }
                context.Response.Close();
            }
        }

        private void Handle(string body)
        {
            using (var json = JsonDocument.Parse(body))
            {
                var root = json.RootElement;
                // The configuration's link ends with its id.
                var configuration = root.GetProperty("niddConfiguration").GetString().TrimEnd('/');
                // For example, ".../configurations/cfg7/" gives "cfg7".
                var configurationId = configuration.Substring(configuration.LastIndexOf('/') + 1);
                // A notification without "data" is acknowledged and dropped.
                if (!root.TryGetProperty("data", out var data)) return;
                Action<byte[]> onData = null;
                // The callback is picked under the lock but called outside it, so a subscriber can
                // take its own lock without also holding _subscribers.
                lock (_subscribers)
                    if (_subscribers.TryGetValue(configurationId, out var list)) onData = list[list.Count - 1];
                if (onData != null) onData(data.GetBytesFromBase64());
                else _log?.LogWarning("NotificationsListenerService, no subscriber for the configuration {0}", configurationId);
            }
        }
    }
}
