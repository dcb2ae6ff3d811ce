/*
 * Load state write request; the handler requires Value and Password before contacting the device.
 */
namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class DeviceWriteMeterLoadStateModel
    {
        public int DeviceId { get; set; }

        public byte MeterId { get; set; }

        public string Password { get; set; }

        public bool? Value { get; set; }
    }
}
