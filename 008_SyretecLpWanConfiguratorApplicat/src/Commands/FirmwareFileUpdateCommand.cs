/*
 * A MediatR request with no response value that carries a password and a file, both fixed in the
 * constructor.
 */
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands
{
    public class FirmwareFileUpdateCommand : IRequest
    {
        public FirmwareFileUpdateCommand(string password, IFile file)
        {
            Password = password;
            File = file;
        }

        public string Password { get; }

        public IFile File { get; }
    }
}
