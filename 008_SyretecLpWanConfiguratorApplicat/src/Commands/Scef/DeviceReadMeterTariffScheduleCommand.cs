/*
 * MediatR request carrying the model for reading a meter's tariff schedule.
 */
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{

    public class DeviceReadMeterTariffScheduleCommand : IRequest
    {


        public DeviceReadMeterTariffScheduleModel Model { get; set; }
    }
}
