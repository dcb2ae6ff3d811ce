namespace Syretec.LpWan.Configurator.Services.Scef
{
    public enum DeviceProgressStatus
    {
        Running,
        Completed,
        Error
    }

    /// <summary>Where a job on one SCEF device stands.</summary>
    public class DeviceProgress
    {
        /// <summary>
        /// Instances come only from the factory methods below, which fix how status, description
        /// and percent go together.
        /// </summary>
        private DeviceProgress(string externalId, DeviceProgressStatus status, string description, Percent percent)
        {
            ExternalId = externalId;
            Status = status;
            Description = description;
            Percent = percent;
        }

        public string ExternalId { get; }
        public DeviceProgressStatus Status { get; }
        public string Description { get; }
        public Percent Percent { get; }

        public static DeviceProgress Running(string externalId, string description, Percent percent) =>
            new DeviceProgress(externalId, DeviceProgressStatus.Running, description, percent);

        /// <summary>
        /// Completed always reports 100 percent with no description.
        /// </summary>
        public static DeviceProgress Completed(string externalId) =>
            new DeviceProgress(externalId, DeviceProgressStatus.Completed, null, new Percent(100));

        /// <summary>
        /// Error always reports 0 percent, whatever progress was made, and carries the message as
        /// description.
        /// </summary>
        public static DeviceProgress Error(string externalId, string message) =>
            new DeviceProgress(externalId, DeviceProgressStatus.Error, message, new Percent(0));
    }
}
