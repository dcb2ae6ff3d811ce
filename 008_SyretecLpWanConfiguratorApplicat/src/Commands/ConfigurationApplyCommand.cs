/*
 * Defines the MediatR request for applying a configuration: the configuration itself, a password
 * and template options.
 */
using Syretec.LpWan.Configurator.Domain;

namespace Syretec.LpWan.Configurator.Application.Commands
{
    using Exceptions;
    using Logging;
    using MediatR;
    using Mercury.LpWan.Client;
    using Repository;
    using Services;

    public class ConfigurationApplyCommand : IRequest
    {
        public ConfigurationApplyCommandModel Model { get; set; }
    }

    public class ConfigurationApplyCommandModel
    {
        public ConfigurationModel Configuration { get; set; }

        public TemplateModel Template { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Holds a template name and a flag for whether the applied configuration is saved as a
        /// template.
        /// </summary>
        public class TemplateModel
        {
            public string TemplateName { get; set; }

            public bool SaveAsTemplate { get; set; }
        }
    }
}
