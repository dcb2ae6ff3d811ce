/*
 * A list wrapper for SCEF configurations; each nested Configuration holds its config id, scsAsId,
 * external id, notification destination and duration as strings.
 */
using System.Collections.Generic;

namespace Syretec.LpWan.Configurator.Dto.Scef
{
    public class ConfigurationsDto
    {
        public List<Configuration> Configurations { get; set; }

        public class Configuration
        {
            public string ConfigId { get; set; }

            public string ScsAsId { get; set; }

            public string ExternalId { get; set; }

            public string NotificationDestination { get; set; }

            public string Duration { get; set; }
        }
    }
}
