/*
 * Parameterless request that makes ConfigurationsReadHandler reload the server configurations into
 * connection storage.
 */
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class ConfigurationsReadCommand : IRequest
    {
    }
}
