/*
 * Carries the inputs for a batch firmware update: the target external ids, a password and the
 * firmware file, all fixed at construction.
 */
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Exceptions.Scef;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.Channels.Nidd;
using MediatR;
using System.Collections.Generic;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    /// <summary>
    /// Implements both the IRequest and IRequest&lt;Unit&gt; MediatR request interfaces.
    /// </summary>
    public class FirmwareBatchUpdateCommand : IRequest, IRequest<Unit>
    {
        public FirmwareBatchUpdateCommand(IEnumerable<string> externalIds, string password, IFile file)
        {
            ExternalIds = externalIds;
            Password = password;
            File = file;
        }

        public string Password { get; }

        public IFile File { get; }

        public IEnumerable<string> ExternalIds { get; }
    }
}
