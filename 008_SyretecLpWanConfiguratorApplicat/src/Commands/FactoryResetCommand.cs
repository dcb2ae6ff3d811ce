using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands
{
    /// <summary>
    /// Writes the module's factory settings and reboots it; the password is the module's write
    /// password.
    /// </summary>
    public class FactoryResetCommand : IRequest
    {
        public FactoryResetCommandModel Model { get; set; }
    }

    public class FactoryResetCommandModel
    {
        public string Password { get; set; }
    }
}
