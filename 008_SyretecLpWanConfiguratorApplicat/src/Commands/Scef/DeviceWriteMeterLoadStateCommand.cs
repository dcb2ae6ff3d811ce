/*
 * MediatR request carrying the model for switching a meter's load.
 */
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{

    public class DeviceWriteMeterLoadStateCommand : IRequest
    {

        public DeviceWriteMeterLoadStateModel Model { get; set; }
    }
}
