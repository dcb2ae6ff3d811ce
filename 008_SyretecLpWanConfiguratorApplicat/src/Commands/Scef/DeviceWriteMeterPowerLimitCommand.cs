/*
 * MediatR request carrying the model for writing a meter's power limit.
 */
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class DeviceWriteMeterPowerLimitCommand : IRequest
    {
        public DeviceWriteMeterPowerLimitModel Model { get; set; }
    }

}
