using System.Collections.Generic;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.ValueObjects;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    /// <summary>
    /// Persistent store keyed by device externalId, and for archives also by meter id.
    /// </summary>
    public interface IRepository
    {
        void SaveDevices(IEnumerable<Device> devices);
        DeviceConfig LoadDeviceConfig(string externalId);
        void SaveDeviceConfig(string externalId, DeviceConfig deviceConfig);
        IEnumerable<MeterData> LoadMetersData(string externalId);
        void SaveMetersData(string externalId, IEnumerable<MeterData> metersData);
        IEnumerable<MeterArchiveValue> LoadMeterEnergyMonthArchive(string externalId, byte meterId, DateRange dateRange);
        /// <summary>
        /// Without a range, every stored value of the archive is loaded.
        /// </summary>
        IEnumerable<MeterArchiveValue> LoadMeterEnergyMonthArchive(string externalId, byte meterId);
        void SaveMeterEnergyMonthArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values);
        IEnumerable<MeterArchiveValue> LoadMeterEnergyDayArchive(string externalId, byte meterId, DateRange dateRange);
        IEnumerable<MeterArchiveValue> LoadMeterEnergyDayArchive(string externalId, byte meterId);
        void SaveMeterEnergyDayArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values);
        IEnumerable<MeterArchiveValue> LoadMeterPowerProfileArchive(string externalId, byte meterId, DateRange dateRange);
        IEnumerable<MeterArchiveValue> LoadMeterPowerProfileArchive(string externalId, byte meterId);
        void SaveMeterPowerProfileArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values);
        /// <summary>
        /// Maps a numeric device id to the device's externalId.
        /// </summary>
        string Id2ExternalId(int id);
    }
}
