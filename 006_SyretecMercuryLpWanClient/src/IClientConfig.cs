/*
 * Drives a device configuration session: connect, disconnect, reboot, read and write
 * configuration, send modem and meter commands, and write firmware. Each operation returns a
 * success flag and puts any failure text in errorString. Each has a matching IClientConfigCallback
 * method and a ManualResetEvent in ClientConfigCallbackParams. The interface extends IDisposable.
 */
using System;
using Syretec.Languages;
using Syretec.Mercury.LpWan.Protocol;
using Syretec.Types;

namespace Syretec.Mercury.LpWan.Client
{
    public interface IClientConfig : IDisposable
    {
        /// <summary>
        /// The timeout is a ushort, so it ranges from 0 to 65535.
        /// </summary>
        bool Connect(ushort timeout, out LocalizedText errorString);

        bool Disconnect(out LocalizedText errorString);

        bool Reboot(out LocalizedText errorString);

        bool ReadConfig(out LocalizedText errorString);

        /// <summary>
        /// Takes the same two inputs that WriteConfigParams bundles.
        /// </summary>
        bool WriteConfig(bool clearConfig, ConfigParams[] configParams, out LocalizedText errorString);

        bool SendModemCommand(ModemCommand command, out LocalizedText errorString);

        bool SendModemCommand2(String command, out LocalizedText errorString);

        bool SendMeterCommand(byte meterNumber, MeterCommand command, out LocalizedText errorString);
        /// <summary>
        /// Takes a single parameter object in place of the separate meter number and command enum.
        /// </summary>
        bool SendMeterCommand(MeterCommandParams commandParams, out LocalizedText errorString);

        bool SendMeterCommand2(byte meterNumber, byte[] command, out LocalizedText errorString);

        bool WriteFirmware(FirmwareDataParams dataParams, out LocalizedText errorString);
    }
}
