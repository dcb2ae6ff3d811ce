/*
 * MediatR request carrying the model for reading a meter's time.
 */
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{

    public class DeviceReadMeterTimeCommand : IRequest
    {
        public DeviceReadMeterTimeModel Model { get; set; }
    }
}
