using System;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    /// <summary>
    /// A NIDD configuration as it is to stand on the operator's platform: the device, where its
    /// notifications go, and until when.
    /// </summary>
    public class PlatformConfiguration
    {
        public PlatformConfiguration(string externalId, string notificationDestination, DateTime duration)
        {
            if (string.IsNullOrWhiteSpace(externalId))
                throw new ArgumentException("ExternalId не задан", nameof(externalId));
            if (!Uri.TryCreate(notificationDestination, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                throw new ArgumentException($"Неверный урл нотификации: {notificationDestination}", nameof(notificationDestination));

            ExternalId = externalId;
            NotificationDestination = notificationDestination;
            Duration = duration;
        }

        public string ExternalId { get; }
        public string NotificationDestination { get; }
        public DateTime Duration { get; }
    }
}
