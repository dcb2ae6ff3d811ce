namespace Syretec.LpWan.Configurator.Docs.Scef
{
    /// <summary>One row read from an imported configurations document.</summary>
    public class ConfigurationParseDto
    {
        /// <summary>How the expiry of a notification destination is written.</summary>
        public const string DurationFormat = "yyyy-MM-ddTHH:mm:ssZ";

        public string ExternalId { get; set; }
        public string NotificationDestination { get; set; }
        public string Duration { get; set; }
    }
}
