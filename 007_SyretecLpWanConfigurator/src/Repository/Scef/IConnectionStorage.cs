using System;
using System.Collections.Generic;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.ValueObjects;
using Syretec.Mercury.LpWan.Protocol;
using Device = Syretec.LpWan.Configurator.Domain.Scef.Device;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    /// <summary>
    /// Devices, their configuration and meter readings for one session. Meters are addressed by
    /// device externalId plus meterId.
    /// </summary>
    public interface IConnectionStorage
    {
        void OpenSession(ConnectionParams connectionParams);
        void CloseSession();
        ConnectionParams GetConnectionParams();
        /// <summary>
        /// A device can be looked up by externalId or by numeric id.
        /// </summary>
        Device GetDevice(string externalId);
        Device GetDevice(int id);
        DeviceState GetDeviceState(string externalId);
        IReadOnlyCollection<Device> GetDevices();
        IReadOnlyCollection<DeviceState> GetDevicesState();
        bool IsConnected();
        void SaveDevices(IEnumerable<Device> devices);
        void UpdateDeviceConfig(string externalId, ConfigParams[] configParams);
        /// <summary>
        /// Each update stores the meter's serial and clock time along with the value.
        /// </summary>
        void UpdateMeterInstantValues(string externalId, byte meterId, string serial, DateTime dateMeter, IEnumerable<InstantaneousValue> values);
        void UpdateMeterEnergy(string externalId, byte meterId, string serial, DateTime dateMeter, IEnumerable<InstantaneousValue> values);
        void UpdateMeterPassport(string externalId, byte meterId, string serial, DateTime dateMeter, Syretec.Mercury.LpWan.Protocol.MeterPassport value);
        /// <summary>
        /// A state also keeps the times its read started and ended.
        /// </summary>
        void UpdateMeterState(string externalId, byte meterId, string serial, DateTime dateMeter, MeterStateParams value, DateTimeOffset dateReadStart, DateTimeOffset dateReadEnd);
        void UpdateMeterLoadState(string externalId, byte meterId, string serial, DateTime dateMeter, bool value);
        void UpdateMeterPowerLimit(string externalId, byte meterId, string serial, DateTime dateMeter, ushort value, ushort duration);
        void UpdateMeterTariffSchedule(string externalId, byte meterId, string serial, DateTime dateMeter, ScheduleParams<byte> value);
        IReadOnlyCollection<MeterData> GetMetersData(string externalId);
        /// <summary>
        /// Archive reads return only the values within the given date range.
        /// </summary>
        IReadOnlyCollection<MeterArchiveValue> GetMeterEnergyMonthArchive(string externalId, byte meterId, DateRange dateRange);
        /// <summary>
        /// AddOrUpdate merges values: new entries are added and existing ones are updated.
        /// </summary>
        void AddOrUpdateMeterEnergyMonthArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values);
        IReadOnlyCollection<MeterArchiveValue> GetMeterEnergyDayArchive(string externalId, byte meterId, DateRange dateRange);
        void AddOrUpdateMeterEnergyDayArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values);
        IReadOnlyCollection<MeterArchiveValue> GetMeterPowerProfileArchive(string externalId, byte meterId, DateRange dateRange);
        void AddOrUpdateMeterPowerProfileArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values);
    }
}
