/*
 * Request with no fields, answered through MediatR with a ConfigurationModel.
 */
namespace Syretec.LpWan.Configurator.Application.Queries
{
    using Syretec.LpWan.Configurator.Domain;
    using MediatR;

    public class ConfigurationQuery : IRequest<ConfigurationModel>
    {
    }
}
