/*
 * MediatR request carrying the model for reading a meter's state.
 */
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{

    public class DeviceReadMeterStateCommand : IRequest
    {

        public DeviceReadMeterStateModel Model { get; set; }
    }
}
