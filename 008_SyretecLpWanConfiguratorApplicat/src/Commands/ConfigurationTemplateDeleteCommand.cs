namespace Syretec.LpWan.Configurator.Application.Commands
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using MediatR;
    using Syretec.LpWan.Configurator.Repository;

    /// <summary>Deletes a saved configuration template by its number.</summary>
    public class ConfigurationTemplateDeleteCommand : IRequest
    {
        /// <summary>
        /// Template number as the repository knows it.
        /// </summary>
        public int Id { get; set; }
    }

    public class ConfigurationTemplateDeleteHandler : IRequestHandler<ConfigurationTemplateDeleteCommand>
    {
        private readonly IConfigurationTemplateRepository _configurationTemplateRepository;

        public ConfigurationTemplateDeleteHandler(IConfigurationTemplateRepository configurationTemplateRepository)
        {
            _configurationTemplateRepository = configurationTemplateRepository ?? throw new ArgumentNullException(nameof(configurationTemplateRepository));
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. What happens for an unknown Id is up to
        /// the repository.
        /// </summary>
        public Task<Unit> Handle(ConfigurationTemplateDeleteCommand request, CancellationToken cancellationToken)
        {
            _configurationTemplateRepository.Delete(request.Id);
            return Task.FromResult(Unit.Value);
        }
    }
}
