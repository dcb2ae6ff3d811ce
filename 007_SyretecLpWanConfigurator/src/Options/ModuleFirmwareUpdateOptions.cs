/*
 * Firmware update tuning for two modem families, each with its own ModemOptions instance filled
 * with defaults. The settings are waits after exec and for boot in seconds, a delay between pages
 * in milliseconds, a safety timer, the page size, how often state is checked, and how many times a
 * page is resent.
 */
namespace Syretec.LpWan.Configurator.Options
{
    public class ModuleFirmwareUpdateOptions
    {
        public ModemOptions BC66 { get; set; } = new ModemOptions();

        public ModemOptions M66XX { get; set; } = new ModemOptions();

        public class ModemOptions
        {
            public int WaitAfterExecSeconds { get; set; } = 30;

            public int WaitBootSeconds { get; set; } = 20;

            public int DelayBetweenPagesMs { get; set; } = 1500;

            public ushort SafetyTimer { get; set; } = 5;

            public ushort PageSize { get; set; } = 128;

            public byte CheckStateEvery { get; set; } = 20;

            public byte PagesResendAttempts { get; set; } = 5;
        }
    }
}
