using System;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    /// <summary>
    /// Where the operator posts a configuration's notifications, and until when.
    /// </summary>
    public class NotificationDestination
    {
        public NotificationDestination(Uri uri, DateTimeOffset duration)
        {
            Uri = uri;
            DateTo = duration;
        }

        public Uri Uri { get; }
        public DateTimeOffset DateTo { get; }
    }
}
