namespace Syretec.LpWan.Configurator.Options
{
    /// <summary>
    /// BaseUrl is empty by default and has to be configured.
    /// </summary>
    public class FirmwareUpdateOptions
    {
        public string BaseUrl { get; set; } = string.Empty;
        /// <summary>
        /// Both waits are in seconds.
        /// </summary>
        public int WaitAfterCommand { get; set; } = 60; //wait after InstallFirmware command and others comands
        public int WaitRebootTimeout { get; set; } = 60; //timeout for connect after reboot
    }
}
