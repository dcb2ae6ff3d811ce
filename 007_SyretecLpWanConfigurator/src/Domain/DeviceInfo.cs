/*
 * Identification data of a device. Serial and the three version strings default to a dash until
 * assigned, while the module fields and Modem start unset.
 */
namespace Syretec.LpWan.Configurator.Domain
{
    public class DeviceInfo
    {
        public string Serial { get; set; } = "-";
        public string ModuleCompany { get; set; }
        public string ModuleName { get; set; }
        public string ModuleRevision { get; set; }
        public Modems Modem { get; set; }
        public string OsVersion { get; set; } = "-";
        public string SoftVersion { get; set; } = "-";
        public string HardVersion { get; set; } = "-";
    }
}
