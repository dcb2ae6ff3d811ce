using System;

namespace Syretec.LpWan.Configurator.Services.Modem
{
    /// <summary>An AT command made from an argument (the firmware URL for the update).</summary>
    public class ModemAtCommand
    {
        public ModemAtCommand(Func<string, string> command)
        {
            Command = command;
        }

        public Func<string, string> Command { get; }
    }

    /// <summary>The modem of the module, as far as the firmware update by URL needs it.</summary>
    public interface IModem
    {
        ModemAtCommand UpdateSoftwareCommand { get; }
    }

    /// <summary>Quectel modems download and install firmware from a URL with AT+QFOTADL.</summary>
    public abstract class QuectelModem : IModem
    {
        public ModemAtCommand UpdateSoftwareCommand { get; } = new ModemAtCommand(url => $"AT+QFOTADL=\"{url}\"");
    }

    public class BC66Modem : QuectelModem { }

    public class M66DSModem : QuectelModem { }

    public class M66FAModem : QuectelModem { }

    public class M66FBModem : QuectelModem { }

    public class BG95M3LAR02A03Modem : QuectelModem { }
}
