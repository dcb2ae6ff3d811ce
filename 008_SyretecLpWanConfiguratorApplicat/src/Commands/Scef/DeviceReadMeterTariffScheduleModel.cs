/*
 * Request data: device id and byte meter number to read.
 */
namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class DeviceReadMeterTariffScheduleModel
    {
        public int DeviceId { get; set; }

        public byte MeterId { get; set; }
    }
}
