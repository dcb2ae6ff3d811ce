/*
 * Defines a MediatR request with no result value that carries one IFile for importing SCEF
 * configurations. The file is given to the constructor and can later be replaced through the
 * settable property.
 */
using MediatR;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services.Scef;
using Syretec.LpWan.Configurator.Validation;
using Syretec.LpWan.Configurator.Dto.Scef;
using Syretec.LpWan.Configurator.Docs.Scef;
using DecoderLibrary;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Options;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    #region Command
    public class ConfigurationsImportFileCommand : IRequest
    {
        /// <summary>
        /// The file is stored as given; a null argument is not rejected here.
        /// </summary>
        public ConfigurationsImportFileCommand(IFile file)
        {
            this.File = file;
        }

        public IFile File { get; set; }
    }
    #endregion
}
