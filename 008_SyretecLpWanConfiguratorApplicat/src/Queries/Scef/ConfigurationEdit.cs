/*
 * A MediatR request keyed by an external id, answered by a model with that id's config id,
 * duration and notification destinations.
 */
using MediatR;
using System.Collections.Generic;
using System.Security;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class ConfigurationEditQuery : IRequest<ConfigurationEditModel>
    {
        public string ExternalId { get; set; }
    }

    public class ConfigurationEditModel
    {
        public string ExternalId { get; set; }
        public string ConfigId { get; set; }
        public long Duration { get; set; }
        public IEnumerable<string> NotificationDestinations { get; set; }
    }
}
