/*
 * Returns a blank import template document. The query carries no data, so every request gets its
 * file only from the injected template generator, and the handler adds nothing of its own.
 */
using Syretec.LpWan.Configurator.Docs;
using Syretec.LpWan.Configurator.Docs.Scef;
using Syretec.LpWan.Configurator.Repository.Scef;
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class ConfigurationsImportTemplateFileQuery : IRequest<DocFileResult>
    {
    }

    public class ConfigurationsImportTemplateFileHandler : IRequestHandler<ConfigurationsImportTemplateFileQuery, DocFileResult>
    {
        private readonly IConfigDocTemplateGen _configDocTemplateGen;

        /// <summary>
        /// A null generator fails here rather than at the first request.
        /// </summary>
        public ConfigurationsImportTemplateFileHandler(IConfigDocTemplateGen configDocTemplateGen)
        {
            this._configDocTemplateGen = configDocTemplateGen ?? throw new ArgumentNullException(nameof(configDocTemplateGen));
        }

        public Task<DocFileResult> Handle(ConfigurationsImportTemplateFileQuery request, CancellationToken cancellationToken)
        {
            // Generation is synchronous, and the result is wrapped in a completed task.
            return Task.FromResult(_configDocTemplateGen.Generate());
        }
    }
}
