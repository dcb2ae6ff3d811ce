/*
 * Request and model carrying the connection mode, notification URI, ScsAsId and credentials.
 * ConnectHandler uses every field except Mode.
 */
using Syretec.LpWan.Configurator.Domain;
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class ConnectCommand : IRequest
    {
        public ConnectCommandModel Model { get; set; }
    }

    public class ConnectCommandModel
    {
        public ConnectionMode Mode { get; set; }

        public string NotificationUri { get; set; }

        public string ScsAsId { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
