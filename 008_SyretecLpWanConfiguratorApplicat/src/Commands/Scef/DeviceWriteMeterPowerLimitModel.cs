/*
 * Power limit write request; Duration is needed only when Value is above zero.
 */
namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class DeviceWriteMeterPowerLimitModel
    {
        public int DeviceId { get; set; }

        public byte MeterId { get; set; }

        public string Password { get; set; }

        public ushort? Value { get; set; }

        public ushort? Duration { get; set; }
    }
}
