/*
 * Wraps one configuration client for a single device. Each operation calls the client, then turns
 * its boolean outcome and optional localized text into a DeviceOperationResult. Operations that
 * need authorisation first put the password into the LpWanConfigParams instance held here.
 * RealDeviceFactory passes that same instance to the client it builds, so the password set here is
 * part of the parameters that client was given.
 */
using System;
using System.Linq;
using Syretec.LpWan.Configurator.Utils;
using Syretec.Mercury.LpWan.Client;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Services
{
    public class Device : IDevice
    {
        private readonly LpWanConfigParams _params;
        private readonly IClientConfig _clientConfig;

        public Device(LpWanConfigParams @params, IClientConfig clientConfig)
        {
            _params = @params;
            _clientConfig = clientConfig;
        }

        public IDeviceOperationResult Connect(ushort timeout)
        {
            var operationResult = _clientConfig.Connect(timeout, out var localizedText);

            // The message is null when the client gives back no localized text. The success flag
            // alone decides IsOk.
            return new DeviceOperationResult(operationResult, localizedText?.Text);
        }
        
        /// <summary>
        /// Writes with the clear flag set. The caller's parameters get one extra ConfigPasswords
        /// entry that carries the same password as the write password, so the device is sent a
        /// write password equal to the one used to authorise this write.
        /// </summary>
        public IDeviceOperationResult WriteConfig(string password, ConfigParams[] configParams)
        {
            _params.PasswordWrite = password;

            var operationResult = _clientConfig.WriteConfig(clearConfig: true, 
                configParams.Concat(CreatePasswordsConfigParams(password)).ToArray(), out var localizedText);

            
            
            return new DeviceOperationResult(operationResult, localizedText?.Text);
        }

        public IDeviceOperationResult ReadConfig()
        {
            var operationResult = _clientConfig.ReadConfig(out var localizedText);

            return new DeviceOperationResult(operationResult, localizedText?.Text);
        }

        /// <summary>
        /// Same client call as WriteConfig with the clear flag set, but with a null parameter array
        /// and no password entry. Only the password for authorisation is supplied.
        /// </summary>
        public IDeviceOperationResult FactoryReset(string password)
        {
            _params.PasswordWrite = password;
            var operationResult = _clientConfig.WriteConfig(
                clearConfig: true,
                configParams: default(ConfigParams[]),
                out var localizedText
            );

            return new DeviceOperationResult(operationResult, localizedText?.Text);
        }

        /// <summary>
        /// The old password goes into the shared parameters for authorisation. The only entry sent
        /// is a ConfigPasswords entry holding the new password, and the clear flag is not set.
        /// </summary>
        public IDeviceOperationResult ChangePasswords(string password, string newPassword)
        {
            _params.PasswordWrite = password;
            var operationResult = _clientConfig.WriteConfig
            (
                clearConfig: false, 
                CreatePasswordsConfigParams(newPassword), 
                out var localizedText
            );

            return new DeviceOperationResult(operationResult, localizedText?.Text);
        }


        public IDeviceOperationResult Reboot(string password)
        {
            _params.PasswordWrite = password;

            var operationResult = _clientConfig.Reboot(out var localizedText);

            return new DeviceOperationResult(operationResult, localizedText?.Text);
        }
        
        /// <summary>
        /// Casts the client to IDisposable, which throws InvalidCastException if the client does
        /// not implement it. The result always reports success with no message.
        /// </summary>
        public IDeviceOperationResult Disconnect()
        {
            ((IDisposable)_clientConfig).Dispose();

            return new DeviceOperationResult(true, null);
        }
        
        public IDeviceOperationResult SendModemCommand(ModemCommand command)
        {
            var operationResult = _clientConfig.SendModemCommand(command, out var localizedText);

            return new DeviceOperationResult(operationResult, localizedText?.Text);
        }

        /// <summary>
        /// The raw-string overload goes through SendModemCommand2, not the typed SendModemCommand
        /// used by the overload above.
        /// </summary>
        public IDeviceOperationResult SendModemCommand(string command)
        {
            var operationResult = _clientConfig.SendModemCommand2(command, out var localizedText);

            return new DeviceOperationResult(operationResult, localizedText?.Text);
        }

        public IDeviceOperationResult SendMeterCommand(byte meterNumber, MeterCommand command)
        {
            var operationResult = _clientConfig.SendMeterCommand(meterNumber, command, out var localizedText);

            return new DeviceOperationResult(operationResult, localizedText?.Text);
        }

        public IDeviceOperationResult SendMeterCommand(MeterCommandParams commandParams)
        {
            var operationResult = _clientConfig.SendMeterCommand(commandParams, out var localizedText);

            return new DeviceOperationResult(operationResult, localizedText?.Text);
        }

        /// <summary>
        /// Like the other authorised calls, this sets the shared write password before handing the
        /// firmware data to the client.
        /// </summary>
        public IDeviceOperationResult WriteFirmware(string password, FirmwareDataParams dataParams)
        {
            _params.PasswordWrite = password;
            var operationResult = _clientConfig.WriteFirmware(dataParams, out var localizedText);

            return new DeviceOperationResult(operationResult, localizedText?.Text);
        }

        /// <summary>
        /// Only the write password is filled in. EncryptPassword is left null.
        /// </summary>
        private ConfigPasswords CreateConfigPasswords(string password) => new ConfigPasswords
        {
            WritePassword = password, 
            EncryptPassword = null
        };
        
        private ConfigParams[] CreatePasswordsConfigParams(string password) => new ConfigParams[] { CreateConfigPasswords(password) };
    }
}
