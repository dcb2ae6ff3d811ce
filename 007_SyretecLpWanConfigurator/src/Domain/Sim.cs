/*
 * Settings for one SIM: its mode, separate APN credentials for regular and NIDD use, a PIN code,
 * and the NTP server, port and period.
 */
namespace Syretec.LpWan.Configurator.Domain
{
    public class Sim
    {
        public SimModes Mode { get; set; }

        public string Apn { get; set; }
        public string ApnUser { get; set; }
        public string ApnPassword { get; set; }

        public string NiddApn { get; set; }
        public string NiddApnUser { get; set; }
        public string NiddApnPassword { get; set; }

        public string PinCode { get; set; }

        public string NtpServer { get; set; }
        public ushort NtpPort { get; set; }
        public ushort NtpPeriod { get; set; }
    }
}
