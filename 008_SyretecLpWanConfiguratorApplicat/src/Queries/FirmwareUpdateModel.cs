/*
 * Groups the firmware update data into separate Os and App blocks.
 */
namespace Syretec.LpWan.Configurator.Application.Queries
{
    public class FirmwareUpdateModel
    {
        public FirmwareUpdateBlock Os { get; set; }
        public FirmwareUpdateBlock App { get; set; }
    }
}
