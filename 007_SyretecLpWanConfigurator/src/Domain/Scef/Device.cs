/*
 * An SCEF device record that ties an externalId and scsAsId to a required DeviceConfiguration and
 * carries a numeric Id. The shorter constructor sets Id to 0, and the internal SetId can assign it
 * later from inside the assembly.
 */
using System;

namespace Syretec.LpWan.Configurator.Domain.Scef
{
    public class Device
    {
        public Device(string externalId, string scsAsId, DeviceConfiguration configuration)
            : this(0, externalId, scsAsId, configuration)
        {
        }

        public Device(int id, string externalId, string scsAsId, DeviceConfiguration configuration)
        {
            // Both ids must be non-blank and configuration must be non-null; id is not
            // range-checked, so 0 or a negative value is accepted.
            if (string.IsNullOrWhiteSpace(externalId)) throw new ArgumentException("'externalId' cannot be null or whitespace.", nameof(externalId));
            if (string.IsNullOrWhiteSpace(scsAsId)) throw new ArgumentException("'scsAsId' cannot be null or whitespace.", nameof(scsAsId));

            ExternalId = externalId;
            ScsAsId = scsAsId;
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            Id = id;
        }

        public string ExternalId { get; private set; }
        public string ScsAsId { get; private set; }
        public DeviceConfiguration Configuration { get; private set; }
        public int Id { get; private set; }

        internal void SetId(int id)
        {
            Id = id;
        }
    }
}
