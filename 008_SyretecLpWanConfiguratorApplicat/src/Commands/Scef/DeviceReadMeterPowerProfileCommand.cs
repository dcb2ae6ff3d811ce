/*
 * Declares the MediatR request and input model for reading a meter's power profile: a device id, a
 * meter number, and a from and to date held as ints.
 */
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    #region DeviceReadMeterPowerProfileCommand
    public class DeviceReadMeterPowerProfileCommand : IRequest
    {
        public DeviceReadMeterPowerProfileModel Model { get; set; }
    }

    public class DeviceReadMeterPowerProfileModel
    {
        public int DeviceId { get; set; }

        public byte MeterId { get; set; }

        public int DateFrom { get; set; }

        public int DateTo { get; set; }
    }
    #endregion
}
