/*
 * Status of an SCEF configuration. IsActive is true only when Status equals ACTIVE exactly, so a
 * null value or a different letter case counts as inactive.
 */
namespace Syretec.LpWan.Configurator.Dto.Scef
{
    public class ConfigurationDto
    {
        public string Status { get; set; }

        public string NotificationDestination { get; set; }

        public string Duration { get; set; }

        public string ExternalId { get; set; }

        public bool ReliableDataService { get; set;  }

        public bool IsActive
        {
            get
            {
                return Status == "ACTIVE";
            }
        }
    }
}
