/*
 * Keeps the state of one connection session and routes device, config, meter-data and archive
 * reads and writes to the repository that the manager hands out for the connection's ScsAsId.
 * Device states are cached in a dictionary keyed by external id: SaveDevices replaces the whole
 * dictionary, UpdateDeviceConfig replaces one entry, and CloseSession clears it. Meter data is
 * updated by loading the stored meter list, rebuilding one meter's record and saving the whole
 * list back. Archive updates merge new values over the stored ones by (Time, ValueType). Any
 * method that touches the repository needs OpenSession first, and CloseSession sets the repository
 * back to null.
 */
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.ValueObjects;
using Syretec.Mercury.LpWan.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using Device = Syretec.LpWan.Configurator.Domain.Scef.Device;
using MeterPassport = Syretec.LpWan.Configurator.Domain.Scef.MeterPassport;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class ConnectionStorage : IConnectionStorage
    {
        #region fields
        private readonly IRepositoryManager _repositoryManager;
        /// <summary>
        /// Null until OpenSession and again after CloseSession.
        /// </summary>
        private IRepository _repository;
        /// <summary>
        /// An empty value means "not connected"; IsConnected reads only this field.
        /// </summary>
        private ConnectionParams _connectionParams = ConnectionParams.Empty();
        /// <summary>
        /// Filled only by SaveDevices and UpdateDeviceConfig, not when a session opens, so
        /// GetDevice finds nothing until devices have been saved in this session.
        /// </summary>
        private Dictionary<string, DeviceState> _devicesState = new Dictionary<string, DeviceState>();
        #endregion

        #region ctor
        public ConnectionStorage(IRepositoryManager repositoryManager)
        {
            _repositoryManager = repositoryManager ?? throw new ArgumentNullException(nameof(repositoryManager));
        }
        #endregion

        #region public methods

        #region connection
        public void OpenSession(ConnectionParams connectionParams)
        {
            this._connectionParams = connectionParams ?? throw new ArgumentNullException(nameof(connectionParams));
            // A null ScsAsId gives the same store id as an empty one, so the manager never gets a
            // null key.
            _repository = _repositoryManager.GetOrCreate(GetStoreId(_connectionParams));
        }

        public void CloseSession()
        {
            // The id must be taken before the parameters are reset; afterwards GetStoreId would
            // return the empty parameters' id and the wrong store would be closed.
            string storeId = GetStoreId(_connectionParams);
            _connectionParams = ConnectionParams.Empty();
            _devicesState.Clear();
            _repository = null;
            _repositoryManager.Close(storeId);
        }
        #endregion
        #region devices
        public ConnectionParams GetConnectionParams()
        {
            return _connectionParams;
        }

        public Device GetDevice(string externalId)
        {
            return GetDeviceState(externalId)?.Device;
        }

        public Device GetDevice(int id)
        {
            // The repository only maps the numeric id to an external id; the device itself comes
            // from the in-memory cache, so a device that is known to the repository but not cached
            // still returns null.
            string externalId = _repository.Id2ExternalId(id);
            if (externalId == null)
                return null;
            return GetDevice(externalId);
        }

        public DeviceState GetDeviceState(string externalId)
        {
            // An unknown id returns null rather than throwing.
            if (_devicesState.TryGetValue(externalId, out DeviceState devState))
                return devState;
            return null;
        }

        public IReadOnlyCollection<Device> GetDevices()
        {
            // The list is a copy, so later changes to the cache do not show in a result already
            // returned.
            return System.Linq.Enumerable.Select(_devicesState.Values, ds => ds.Device).ToList().AsReadOnly();
        }

        public IReadOnlyCollection<DeviceState> GetDevicesState()
        {
            return _devicesState.Values.ToList().AsReadOnly();
        }

        public bool IsConnected()
        {
            return !_connectionParams.IsEmpty();
        }

        public void SaveDevices(IEnumerable<Device> devices)
        {
            // Example: ids A, B, A give 2 distinct against a count of 3, so it throws. The check
            // runs before anything is saved, so a rejected batch leaves the repository unchanged.
            if (System.Linq.Enumerable.Select(devices, d => d.ExternalId).Distinct().Count() != System.Linq.Enumerable.Count(devices))
                throw new ArgumentException($"{nameof(Device.ExternalId)} has to be unique", nameof(devices));

            _repository.SaveDevices(devices);
            // The cache is rebuilt from this batch alone, and each device's config is loaded back
            // from the repository. Devices cached earlier but missing from the batch drop out.
            _devicesState = System.Linq.Enumerable.ToDictionary(devices, d => d.ExternalId, d => new DeviceState(d, _repository.LoadDeviceConfig(d.ExternalId)));
        }

        public void UpdateDeviceConfig(string externalId, ConfigParams[] configParams)
        {
            if (string.IsNullOrWhiteSpace(externalId))
                throw new ArgumentNullException(nameof(externalId));
            if (configParams == null)
                throw new ArgumentNullException(nameof(configParams));

            Device device = GetDevice(externalId);
            if (device == null)
                throw new Exception($"Not found ({nameof(externalId)} = {externalId})");

            // Only the first entry of each config type counts. If there is none, or it is not the
            // expected subclass, the field stays null.
            string serial = (System.Linq.Enumerable.FirstOrDefault(configParams, cp => cp.ConfigType == ConfigType.CommunicateSerial) as ConfigCommunicateSerial)?.SerialNumber;
            string softVersion = (System.Linq.Enumerable.FirstOrDefault(configParams, cp => cp.ConfigType == ConfigType.CommunicateSoftVersion) as ConfigCommunicateSoftVersion)?.SoftVersion;
            string osVersion = (System.Linq.Enumerable.FirstOrDefault(configParams, cp => cp.ConfigType == ConfigType.CommunicateOsVersion) as ConfigCommunicateOsVersion)?.OsVersion;
            DeviceConfig deviceConfig = new DeviceConfig(serial, softVersion, osVersion, DateTime.Now, configParams);

            // The repository is written before the cache, so if the save throws, the cached state
            // stays as it was.
            _repository.SaveDeviceConfig(externalId, deviceConfig);
            _devicesState[externalId] = new DeviceState(device, deviceConfig);
        }
        #endregion

        #region meters data

        private string GetStoreId(ConnectionParams connectionParams)
        {
            return connectionParams.ScsAsId ?? "";
        }

        public void UpdateMeterInstantValues(string externalId, byte meterId, string serial, DateTime dateMeter, IEnumerable<InstantaneousValue> values)
        {
            // The values are copied into an array here. The current time is the first timestamp
            // and the meter's own date is the second.
            UpdateMeterData<MeterInstants>(externalId, meterId, serial, new MeterInstants(DateTimeOffset.Now, dateMeter, values.ToArray()));
        }

        public void UpdateMeterEnergy(string externalId, byte meterId, string serial, DateTime dateMeter, IEnumerable<InstantaneousValue> values)
        {
            UpdateMeterData<MeterEnergy>(externalId, meterId, serial, new MeterEnergy(DateTimeOffset.Now, dateMeter, values.ToArray()));
        }

        public void UpdateMeterPassport(string externalId, byte meterId, string serial, DateTime dateMeter, Syretec.Mercury.LpWan.Protocol.MeterPassport value)
        {
            UpdateMeterData<MeterPassport>(externalId, meterId, serial, new MeterPassport(DateTimeOffset.Now, dateMeter, value));
        }

        public void UpdateMeterState(string externalId, byte meterId, string serial, DateTime dateMeter, MeterStateParams value, DateTimeOffset dateReadStart, DateTimeOffset dateReadEnd)
        {
            // This is the only updater that builds dateReadStart into the stored value.
            UpdateMeterData<Domain.Scef.MeterState>(externalId, meterId, serial, new Domain.Scef.MeterState(DateTimeOffset.Now, dateReadStart, dateMeter, value));
        }

        public void UpdateMeterLoadState(string externalId, byte meterId, string serial, DateTime dateMeter, bool value)
        {
            UpdateMeterData<MeterLoadState>(externalId, meterId, serial, new MeterLoadState(DateTimeOffset.Now, dateMeter, value));
        }

        public void UpdateMeterPowerLimit(string externalId, byte meterId, string serial, DateTime dateMeter, ushort value, ushort duration)
        {
            UpdateMeterData<MeterPowerLimit>(externalId, meterId, serial, new MeterPowerLimit(DateTimeOffset.Now, dateMeter, value, duration));
        }

        public void UpdateMeterTariffSchedule(string externalId, byte meterId, string serial, DateTime dateMeter, ScheduleParams<byte> value)
        {
            UpdateMeterData<Domain.Scef.MeterTariffSchedule>(externalId, meterId, serial, new Domain.Scef.MeterTariffSchedule(DateTimeOffset.Now, dateMeter, value));
        }

        private void UpdateMeterData<T>(string externalId, byte meterId, string serial, T value)
            where T : MeterDataResult
        {
            // Both read dates are passed as DateTimeOffset.MinValue.
            UpdateMeterData(externalId, meterId, serial, value, DateTimeOffset.MinValue, DateTimeOffset.MinValue);
        }

        /// <summary>
        /// The update works as load, modify, save on the whole meter list of one device. One call
        /// changes one data kind of one meter.
        /// </summary>
        private void UpdateMeterData<T>(string externalId, byte meterId, string serial, T value, DateTimeOffset dateReadStart, DateTimeOffset dateReadEnd)
            where T : MeterDataResult
        {
            if (string.IsNullOrWhiteSpace(externalId))
                throw new ArgumentNullException(nameof(externalId));
            if (string.IsNullOrWhiteSpace(serial))
                throw new ArgumentNullException(nameof(serial));

            IEnumerable<MeterData> metersDataEnumerable = _repository.LoadMetersData(externalId);
            // A null result from the repository is treated as an empty list, so the first update
            // for a device still saves.
            List<MeterData> metersData = metersDataEnumerable?.ToList();
            if (metersData == null)
                metersData = new List<MeterData>();
            List<MeterData> data = metersData;

            // Example: the stored meters have ids 1 and 3, and energy arrives for meter 3. Then i
            // = 1, and only that record's Energy slot is replaced.
            int i = data.FindIndex(md => md.Id == meterId);
            if (i < 0)
            {
                // A new meter record holds only the kind just received. A value that matches none
                // of these types adds nothing, but the list is still saved.
                if (value is MeterInstants instants)
                    data.Add(new MeterData(meterId, serial, instants));
                if (value is MeterEnergy energy)
                    data.Add(new MeterData(meterId, serial, energy));
                if (value is MeterPassport passport)
                    data.Add(new MeterData(meterId, serial, passport));
                if (value is Domain.Scef.MeterState state)
                    data.Add(new MeterData(meterId, serial, state));
                if (value is MeterLoadState loadState)
                    data.Add(new MeterData(meterId, serial, loadState));
                if (value is MeterPowerLimit powerLimit)
                    data.Add(new MeterData(meterId, serial, powerLimit));
                if (value is Domain.Scef.MeterTariffSchedule tariffSchedule)
                    data.Add(new MeterData(meterId, serial, tariffSchedule));
            }
            else
            {
                // The record is rebuilt rather than changed in place. Every slot except the
                // incoming kind is copied over, and the serial is replaced by the one passed in.
                MeterData metData = data[i];
                if (value is MeterInstants itemInstants)
                    data[i] = new MeterData(meterId, serial, itemInstants, metData.Energy, metData.Passport, metData.State, metData.LoadState, metData.PowerLimit, metData.TariffSchdule);
                if (value is MeterEnergy itemEnergy)
                    data[i] = new MeterData(meterId, serial, metData.Instants, itemEnergy, metData.Passport, metData.State, metData.LoadState, metData.PowerLimit, metData.TariffSchdule);
                if (value is MeterPassport itemPassport)
                    data[i] = new MeterData(meterId, serial, metData.Instants, metData.Energy, itemPassport, metData.State, metData.LoadState, metData.PowerLimit, metData.TariffSchdule);
                if (value is Domain.Scef.MeterState itemState)
                    data[i] = new MeterData(meterId, serial, metData.Instants, metData.Energy, metData.Passport, itemState, metData.LoadState, metData.PowerLimit, metData.TariffSchdule);
                if (value is MeterLoadState itemLoadState)
                    data[i] = new MeterData(meterId, serial, metData.Instants, metData.Energy, metData.Passport, metData.State, itemLoadState, metData.PowerLimit, metData.TariffSchdule);
                if (value is MeterPowerLimit itemPowerLimit)
                    data[i] = new MeterData(meterId, serial, metData.Instants, metData.Energy, metData.Passport, metData.State, metData.LoadState, itemPowerLimit, metData.TariffSchdule);
                if (value is Domain.Scef.MeterTariffSchedule itemTariffSchedule)
                    data[i] = new MeterData(meterId, serial, metData.Instants, metData.Energy, metData.Passport, metData.State, metData.LoadState, metData.PowerLimit, itemTariffSchedule);
            }
            // The full list is written back, including meters that were not touched.
            _repository.SaveMetersData(externalId, data);
        }

        public IReadOnlyCollection<MeterData> GetMetersData(string externalId)
        {
            // Stored data wins. Only when the repository has nothing are empty placeholders built
            // from the cached config's meter ids.
            IEnumerable<MeterData> data = _repository.LoadMetersData(externalId);
            if (data == null)
            {
                DeviceState devState = GetDeviceState(externalId);
                // This returns null, not an empty collection, when the device is not cached or has
                // no config yet.
                if (devState == null || devState.Config == null)
                    return null;
                return System.Linq.Enumerable.Select(devState.Config.MetersIds(), id => new MeterData(id)).ToList().AsReadOnly();
            }
            return data.ToList().AsReadOnly();
        }

        #endregion

        #region meters archive

        public IReadOnlyCollection<MeterArchiveValue> GetMeterEnergyMonthArchive(string externalId, byte meterId, DateRange dateRange)
        {
            // A null load becomes an empty collection, so callers never get null from the archive
            // getters.
            return (_repository.LoadMeterEnergyMonthArchive(externalId, meterId, dateRange) ?? new List<MeterArchiveValue>()).ToList().AsReadOnly();
        }

        public void AddOrUpdateMeterEnergyMonthArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values)
        {
            AddOrUpdateArchive(externalId, meterId, values, _repository.LoadMeterEnergyMonthArchive, _repository.SaveMeterEnergyMonthArchive);
        }

        public IReadOnlyCollection<MeterArchiveValue> GetMeterEnergyDayArchive(string externalId, byte meterId, DateRange dateRange)
        {
            return (_repository.LoadMeterEnergyDayArchive(externalId, meterId, dateRange) ?? new List<MeterArchiveValue>()).ToList().AsReadOnly();
        }

        public void AddOrUpdateMeterEnergyDayArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values)
        {
            AddOrUpdateArchive(externalId, meterId, values, _repository.LoadMeterEnergyDayArchive, _repository.SaveMeterEnergyDayArchive);
        }

        public IReadOnlyCollection<MeterArchiveValue> GetMeterPowerProfileArchive(string externalId, byte meterId, DateRange dateRange)
        {
            return (_repository.LoadMeterPowerProfileArchive(externalId, meterId, dateRange) ?? new List<MeterArchiveValue>()).ToList().AsReadOnly();
        }

        public void AddOrUpdateMeterPowerProfileArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values)
        {
            AddOrUpdateArchive(externalId, meterId, values, _repository.LoadMeterPowerProfileArchive, _repository.SaveMeterPowerProfileArchive);
        }

        private void AddOrUpdateArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values, Func<string, byte, IEnumerable<MeterArchiveValue>> loadArchiveFunc, Action<string, byte, IEnumerable<MeterArchiveValue>> saveArchiveFunc)
        {
            // Null or empty input returns without touching the repository.
            if (values == null || !values.Any())
                return;

            // The loader takes no date range, so the whole stored archive of the meter is merged
            // and rewritten.
            IEnumerable<MeterArchiveValue> vals = loadArchiveFunc(externalId, meterId);
            List<MeterArchiveValue> lst = vals?.ToList();
            if (lst == null)
                lst = new List<MeterArchiveValue>();
            // The stored values must be unique by (Time, ValueType), or ToDictionary throws before
            // anything is saved.
            var res = lst.ToDictionary(v => (v.Value.Time, v.Value.ValueType));

            foreach (MeterArchiveValue item in values)
            {
                // Assigning through the indexer overwrites by key. Example: stored (Jan, A) and
                // (Feb, A) plus incoming (Feb, A') and (Mar, A) gives Jan A, Feb A' and Mar A. If
                // the incoming values repeat a key, the later one wins.
                res[(item.Value.Time, item.Value.ValueType)] = item;
            }

            saveArchiveFunc(externalId, meterId, res.Values);
        }
        #endregion

        #endregion
    }
}
