namespace Syretec.LpWan.Configurator.Docs.Scef
{
    /// <summary>One row of the configurations document: a notification destination of a device's configuration.</summary>
    public class ConfigurationGenDto
    {
        /// <summary>
        /// A configuration with several notification destinations gives several rows repeating
        /// ScsAsId, ExternalId and ConfigId. All values are kept as text, Duration included.
        /// </summary>
        public ConfigurationGenDto(string scsAsId, string externalId, string configId, string notificationDestination, string duration)
        {
            ScsAsId = scsAsId;
            ExternalId = externalId;
            ConfigId = configId;
            NotificationDestination = notificationDestination;
            Duration = duration;
        }

        public string ScsAsId { get; }
        public string ExternalId { get; }
        public string ConfigId { get; }
        public string NotificationDestination { get; }
        public string Duration { get; }
    }
}
