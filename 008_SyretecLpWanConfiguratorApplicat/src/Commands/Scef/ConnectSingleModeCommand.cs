/*
 * Request naming, by ExternalId, the device to connect to in single-device mode.
 */
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class ConnectSingleModeCommand : IRequest
    {
        public ConnectSingleModeModel Model { get; set; }
    }

    public class ConnectSingleModeModel
    {
        public string ExternalId { get; set; }
    }
}
