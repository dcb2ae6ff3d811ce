using System;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.ValueObjects;
using Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Services
{
    /// <summary>
    /// Async wrappers over IDevice calls. The handlers read IsOk and ErrorMessage from each result,
    /// and ConfigParams from the connect and read results.
    /// </summary>
    public interface IDeviceProxyService
    {
        /// <summary>
        /// On success the result carries the module's ConfigParams, which ConnectHandler
        /// deserializes into the data storage.
        /// </summary>
        Task<DeviceProxyConnectResult> ConnectAsync(IDevice device, ushort timeout);
        Task<DeviceProxyReadParamsResult> ReadParamsAsync(IDevice device);
        /// <summary>
        /// The apply handler passes an empty string when no password was entered.
        /// </summary>
        Task<DeviceProxyWriteParamsResult> WriteConfigAsync(IDevice device, string password, ConfigParams[] configParams);
        Task<DeviceProxyWriteParamsResult> FactoryResetAsync(IDevice device, string password);
        Task<DeviceProxyWriteParamsResult> ChangePasswordsAsync(IDevice device, string password, string newPassword);
        Task<DeviceProxyExecModemCommandResult> ExecModemCommandAsync(IDevice device, string command);
        Task<DeviceProxyMeterStatusResult> ReadMeterStatusAsync(IDevice device, byte meterNumber);
        Task<DeviceProxyMeterReadInstantaneousResult> ReadMeterInstantaneousAsync(IDevice device, byte meterNumber);
        Task<DeviceProxyMeterReadEnergyResult> ReadMeterEnergyAsync(IDevice device, byte meterNumber);
        Task<DeviceProxyMeterReadArchiveResult> ReadMeterArchiveAsync(IDevice device, byte meterNumber, DateRange dateRange, byte maxCount, byte archiveNumber);
        Task<DeviceProxyMeterReadPassportResult> ReadMeterPassportAsync(IDevice device, byte meterNumber);
        Task<DeviceProxyMeterWriteTimeStartResult> WriteMeterTimeStartAsync(IDevice device, byte meterNumber, string writePassword, WriteTimeParams @params);
        Task<DeviceProxyMeterWriteTimeEndResult> WriteMeterTimeEndAsync(IDevice device, byte meterNumber, string writePassword, DateTime time);
        Task<DeviceProxyMeterReadLoadStateResult> ReadMeterLoadStateAsync(IDevice device, byte meterNumber);
        Task<DeviceProxyMeterWriteLoadStateResult> WriteMeterLoadStateAsync(IDevice device, byte meterNumber, string writePassword, bool loadState);
        Task<DeviceProxyMeterReadPowerLimitResult> ReadMeterPowerLimitAsync(IDevice device, byte meterNumber);
        /// <summary>
        /// A null duration means none is sent along with the limit value.
        /// </summary>
        Task<DeviceProxyMeterWritePowerLimitResult> WriteMeterPowerLimitAsync(IDevice device, byte meterNumber, string writePassword, ushort value, ushort? duration);
        Task<DeviceProxyMeterReadTariffScheduleResult> ReadMeterTariffScheduleAsync(IDevice device, byte meterNumber);
        Task<DeviceProxyMeterWriteTariffScheduleResult> WriteMeterTariffScheduleAsync(IDevice device, byte meterNumber, string writePassword, DateTime startTime, ScheduleParams<byte> tariffSchedule);
        /// <summary>
        /// Takes the same date range and maximum count arguments as the archive read, with a
        /// journal type in place of the archive number.
        /// </summary>
        Task<DeviceProxyMeterReadEventsResult> ReadMeterEventsAsync(IDevice device, byte meterNumber, DateRange dateRange, byte maxCount, JournalType journalType);
        Task<DeviceProxyRebootResult> RebootAsync(IDevice device, string password);
        Task<DeviceProxyWriteFirmwareResult> WriteFirmwareAsyc(IDevice device, string password, FirmwareDataParams dataParams);
    }
}
