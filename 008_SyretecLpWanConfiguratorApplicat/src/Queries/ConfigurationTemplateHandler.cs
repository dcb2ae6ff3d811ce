/*
 * Defines a MediatR query that carries a template Id, and its handler. The handler looks the
 * template up synchronously in the injected repository and wraps the result in an already
 * completed task.
 */
namespace Syretec.LpWan.Configurator.Application.Queries
{
    using Syretec.LpWan.Configurator.Domain;
    using Syretec.LpWan.Configurator.Repository;
    using MediatR;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class ConfigurationTemplateQuery : IRequest<ConfigurationTemplate>
    {
        public int Id { get; set; }
    }

    public class ConfigurationTemplateHandler : IRequestHandler<ConfigurationTemplateQuery, ConfigurationTemplate>
    {
        private readonly IConfigurationTemplateRepository _configurationTemplateRepository;

        public ConfigurationTemplateHandler(IConfigurationTemplateRepository configurationTemplateRepository)
        {
            _configurationTemplateRepository = configurationTemplateRepository ?? throw new ArgumentNullException(nameof(configurationTemplateRepository));
        }

        public Task<ConfigurationTemplate> Handle(ConfigurationTemplateQuery request, CancellationToken cancellationToken)
        {
            // The lookup runs on the calling thread and ignores the cancellation token. Whatever
            // GetById returns for an unknown Id is passed back unchanged.
            return Task.FromResult(_configurationTemplateRepository.GetById(request.Id));
        }
    }
}
