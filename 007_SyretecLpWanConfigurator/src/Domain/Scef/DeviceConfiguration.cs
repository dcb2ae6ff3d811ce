/*
 * The SCEF configuration of a device: a config id, scsAsId and notification destinations. Values
 * are stored as given without checks, and the destinations enumerable is kept by reference rather
 * than copied.
 */
using System.Collections.Generic;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public class DeviceConfiguration
    {
        public DeviceConfiguration(string configId, string scsAsId, IEnumerable<NotificationDestination> notificationDestinations)
        {
            ConfigId = configId;
            ScsAsId = scsAsId;
            NotificationDestinations = notificationDestinations;
        }

        public string ScsAsId { get; private set; }
        public IEnumerable<NotificationDestination> NotificationDestinations { get; }
        public string ConfigId { get; private set; }
    }
}
