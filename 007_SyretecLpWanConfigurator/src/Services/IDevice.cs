using Syretec.Mercury.LpWan.Client;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>
    /// One module reached through the client library. Every operation reports success and a message
    /// through IDeviceOperationResult; the calls that change the module take the module password.
    /// </summary>
    public interface IDevice
    {
        IDeviceOperationResult Connect(ushort timeout);
        IDeviceOperationResult WriteConfig(string password, ConfigParams[] configParams);
        IDeviceOperationResult ReadConfig();
        IDeviceOperationResult FactoryReset(string password);
        IDeviceOperationResult ChangePasswords(string password, string newPassword);
        IDeviceOperationResult Reboot(string password);
        IDeviceOperationResult Disconnect();
        IDeviceOperationResult SendModemCommand(ModemCommand command);
        IDeviceOperationResult SendModemCommand(string command);
        IDeviceOperationResult SendMeterCommand(byte meterNumber, MeterCommand command);
        IDeviceOperationResult SendMeterCommand(MeterCommandParams commandParams);
        IDeviceOperationResult WriteFirmware(string password, FirmwareDataParams dataParams);
    }
}
