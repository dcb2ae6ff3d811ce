/*
 * MediatR request wrapping the model that describes a tariff schedule to write.
 */
using Syretec.LpWan.Configurator.Validation;
using Syretec.Mercury.LpWan.Protocol;
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class DeviceWriteMeterTariffScheduleCommand : IRequest
    {
        public DeviceWriteMeterTariffScheduleModel Model { get; set; }
    }
}
