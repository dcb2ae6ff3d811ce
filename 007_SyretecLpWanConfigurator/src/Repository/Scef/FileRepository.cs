/*
 * Stores per-device data for one store as serialized text files under the user data path, keyed by
 * integer ids that it assigns to external device ids. The id map is read lazily from a single file
 * by the first call that needs it and is kept in two dictionaries, one for each direction. Every
 * load and save first makes sure that map is loaded and then resolves the external id to a local
 * id. A device must be registered through SaveDevices before its config, meter data or archives
 * can be saved, or those saves throw. Device files are grouped into subdirectories of 100 ids
 * each, and loads return null when the device, the file or the deserialized content is missing.
 */
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Environment;
using Syretec.LpWan.Configurator.Serialization;
using Syretec.LpWan.Configurator.ValueObjects;
using System;
using System.Collections.Generic;
using System.Linq;

using File = System.IO.File;
using Path = System.IO.Path;
using Directory = System.IO.Directory;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    /// <summary>
    /// The lazily loaded id maps and the cached root path are both guarded by the single _lock
    /// object.
    /// </summary>
    public class FileRepository : IRepository
    {
        /// <summary>
        /// The id map file sits directly in the store directory, not in a partition directory like
        /// the per-device files.
        /// </summary>
        private static readonly string ID_MAP_FILE_NAME = "devices_ids";
        /// <summary>
        /// Number of consecutive ids that share one partition directory: ids 0 to 99 go to
        /// directory 0, and 100 to 199 go to directory 1.
        /// </summary>
        private const int MAX_DIR_DEVICES = 100;
        
        /// <summary>
        /// Root directory, computed once by GetPath and null until first use.
        /// </summary>
        private string _path;
        private readonly IEnvironment _environment;
        /// <summary>
        /// Name of this store's subdirectory under the root. The constructor rejects a blank value.
        /// </summary>
        private readonly string _storeId;
        /// <summary>
        /// Each serializer turns one kind of DTO graph into the text written to a file, and back
        /// again.
        /// </summary>
        private readonly ISerializationService<List<DeviceIdDto>> _deviceIdsSerializationService;
        private readonly ISerializationService<DeviceConfigDto> _deviceConfigSerializationService;
        private readonly ISerializationService<List<MeterDataDto>> _metersDataSerializationService;
        private readonly ISerializationService<List<MeterArchiveValueDto>> _metersArchiveSerializationService;

        /// <summary>
        /// Maps external id to local id. It stays null until EnshureIdsLoaded runs, and is then
        /// either filled from the map file or empty.
        /// </summary>
        private Dictionary<string, int> _dictExternalIds2Ids;
        /// <summary>
        /// Reverse of _dictExternalIds2Ids. Both are filled and extended together, so they hold the
        /// same pairs.
        /// </summary>
        private Dictionary<int, string> _dictIds2ExternalIds;
        /// <summary>
        /// Highest id assigned so far. A new device gets _maxId + 1, so with no map file the first
        /// id handed out is 1.
        /// </summary>
        private int _maxId;
        /// <summary>
        /// Guards map loading, id generation together with the map file write, and path caching.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Fails fast on a blank storeId or a null dependency. No file access happens here.
        /// </summary>
        public FileRepository(IEnvironment environment, string storeId, ISerializationService<List<DeviceIdDto>> deviceIdsSerializationService, ISerializationService<DeviceConfigDto> deviceConfigSerializationService, ISerializationService<List<MeterDataDto>> metersDataSerializationService, ISerializationService<List<MeterArchiveValueDto>> metersArchiveSerializationService)
        {
            if (string.IsNullOrWhiteSpace(storeId))
            {
                throw new ArgumentException("'storeId' cannot be null or whitespace.", nameof(storeId));
            }
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
            _storeId = storeId;
            _deviceIdsSerializationService = deviceIdsSerializationService ?? throw new ArgumentNullException(nameof(deviceIdsSerializationService));
            _deviceConfigSerializationService = deviceConfigSerializationService ?? throw new ArgumentNullException(nameof(deviceConfigSerializationService));
            _metersDataSerializationService = metersDataSerializationService ?? throw new ArgumentNullException(nameof(metersDataSerializationService));
            _metersArchiveSerializationService = metersArchiveSerializationService ?? throw new ArgumentNullException(nameof(metersArchiveSerializationService));
        }

        /// <summary>
        /// Gives each device its stored local id, or a new one if its external id is unknown. The
        /// whole map file is rewritten only when a new id was added. For example, with the map
        /// {a:1, b:2}, saving a and c sets a to 1, gives c id 3, and writes three entries.
        /// </summary>
        public void SaveDevices(IEnumerable<Device> devices)
        {
            EnshureIdsLoaded();
            // Lookup, id generation and the map write share one lock, so concurrent SaveDevices
            // calls cannot interleave their id assignment.
            lock (_lock)
            {
                var isChanged = false;
                foreach (var device in devices)
                {
                    // If the same external id appears twice in one batch, the second copy gets the
                    // id added earlier in the loop, because the dictionary is updated before the
                    // next item.
                    if (!_dictExternalIds2Ids.TryGetValue(device.ExternalId, out int id))
                    {
                        var newId = GenerateNextId();
                        _dictExternalIds2Ids.Add(device.ExternalId, newId);
                        _dictIds2ExternalIds.Add(newId, device.ExternalId);
                        device.SetId(newId);
                        isChanged = true;
                    }
                    else
                    {
                        device.SetId(id);
                    }
                }

                // A batch of devices that are all known leaves the file untouched.
                if (isChanged)
                {
                    // The file is rebuilt from the full dictionary rather than appended to, so it
                    // lists every mapping.
                    var list = new List<DeviceIdDto>();
                    foreach (var defIds in _dictExternalIds2Ids)
                    {
                        list.Add(new DeviceIdDto
                        {
                            Id = defIds.Value,
                            ExternalId = defIds.Key
                        });
                    }

                    // The store directory may not exist yet on the first save.
                    EnshurePathExists(GetAbsFilePath(ID_MAP_FILE_NAME));
                    File.WriteAllText(GetAbsFilePath(ID_MAP_FILE_NAME), _deviceIdsSerializationService.Serialize(list));
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown device, a missing file, or content that deserializes to
        /// null. Otherwise it maps the DTO back into a DeviceConfig.
        /// </summary>
        public DeviceConfig LoadDeviceConfig(string externalId)
        {
            EnshureIdsLoaded();
            if (!_dictExternalIds2Ids.TryGetValue(externalId, out int id))
            {
                return null;
            }

            var path = GetDeviceConfigFilePath(id);

            if (!File.Exists(path))
            {
                return null;
            }

            var content = File.ReadAllText(path);
            var dto = _deviceConfigSerializationService.Deserialize(content);
            if (dto == null)
            {
                return null;
            }

            return new DeviceConfig(dto.Serial, dto.SoftVersion, dto.OsVersion, dto.DateRead, dto.Params);
        }

        /// <summary>
        /// Unlike the load, an unregistered external id throws here, because the file path is
        /// derived from the local id. Any previous config file is overwritten.
        /// </summary>
        public void SaveDeviceConfig(string externalId, DeviceConfig deviceConfig)
        {
            EnshureIdsLoaded();
            if (!_dictExternalIds2Ids.TryGetValue(externalId, out int id))
            {
                throw new ArgumentException("Device not found", nameof(externalId));
            }

            var dto = new DeviceConfigDto
            {
                Serial = deviceConfig.Serial,
                SoftVersion = deviceConfig.SoftVersion,
                OsVersion = deviceConfig.OsVersion,
                DateRead = deviceConfig.DateRead,
                Params = deviceConfig.Params
            };
            var str = _deviceConfigSerializationService.Serialize(dto);
            var path = GetDeviceConfigFilePath(id);
            // The partition directory is created on demand.
            EnshurePathExists(path);
            File.WriteAllText(path, str);
        }

        /// <summary>
        /// Replaces the device's whole meter-data file with the given list. Each optional section
        /// is copied into its DTO only when present, so absent sections are stored as null.
        /// </summary>
        public void SaveMetersData(string externalId, IEnumerable<MeterData> metersData)
        {
            EnshureIdsLoaded();
            if (!_dictExternalIds2Ids.TryGetValue(externalId, out int id))
            {
                throw new ArgumentException("Device not found", nameof(externalId));
            }

            // ToList enumerates the input once, before serialization.
            var dtos = metersData.Select(md => new MeterDataDto
            {
                Id = md.Id,
                Serial = md.Serial,
                Energy = md.Energy != null ? new MeterEnergyDto
                {
                    DateRead = md.Energy.DateRead,
                    DateMeter = md.Energy.DateMeter,
                    Values = md.Energy.Values
                } : null,
                Instants = md.Instants != null ? new MeterInstantsDto
                {
                    DateRead = md.Instants.DateRead,
                    DateMeter = md.Instants.DateMeter,
                    Values = md.Instants.Values
                } : null,
                Passport = md.Passport != null ? new MeterPassportDto
                {
                    DateRead = md.Passport.DateRead,
                    DateMeter = md.Passport.DateMeter,
                    Value = md.Passport.Value
                } : null,
                State = md.State != null ? new MeterStateDto
                {
                    DateRead = md.State.DateRead,
                    DateReadStart = md.State.DateReadStart,
                    DateMeter = md.State.DateMeter,
                    Value = md.State.Value
                } : null,
                LoadState = md.LoadState != null ? new MeterLoadStateDto
                {
                    DateRead = md.LoadState.DateRead,
                    DateMeter = md.LoadState.DateMeter,
                    Value = md.LoadState.Value
                } : null,
                PowerLimit = md.PowerLimit != null ? new MeterPowerLimitDto
                {
                    DateRead = md.PowerLimit.DateRead,
                    DateMeter = md.PowerLimit.DateMeter,
                    Value = md.PowerLimit.Value,
                    Duration = md.PowerLimit.Duration
                } : null,
                TariffSchedule = md.TariffSchdule != null ? new MeterTariffScheduleDto
                {
                    DateRead = md.TariffSchdule.DateRead,
                    DateMeter = md.TariffSchdule.DateMeter,
                    Value = md.TariffSchdule.Value
                } : null
            }).ToList();

            var str = _metersDataSerializationService.Serialize(dtos);
            var path = GetDeviceMeterDataFilePath(id);
            EnshurePathExists(path);
            File.WriteAllText(path, str);
        }

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an IRepository
        /// reference. Returns null for an unknown device, a missing file or null content. Otherwise
        /// it returns a deferred Select that rebuilds each MeterData with the same null-for-absent
        /// rule; note the constructor takes instants before energy.
        /// </summary>
        IEnumerable<MeterData> IRepository.LoadMetersData(string externalId)
        {
            EnshureIdsLoaded();
            if (!_dictExternalIds2Ids.TryGetValue(externalId, out int id))
            {
                return null;
            }

            var path = GetDeviceMeterDataFilePath(id);
            if (!File.Exists(path))
            {
                return null;
            }

            var str = File.ReadAllText(path);
            var dtos = _metersDataSerializationService.Deserialize(str);
            if (dtos == null)
            {
                return null;
            }

            return dtos.Select(md => new MeterData(
                md.Id, 
                md.Serial, 
                md.Instants != null ? new MeterInstants(md.Instants.DateRead, md.Instants.DateMeter, md.Instants.Values) : null, 
                md.Energy != null ? new MeterEnergy(md.Energy.DateRead, md.Energy.DateMeter, md.Energy.Values) : null, 
                md.Passport != null ? new MeterPassport(md.Passport.DateRead, md.Passport.DateMeter, md.Passport.Value) : null, 
                md.State != null ? new MeterState(md.State.DateRead, md.State.DateReadStart, md.State.DateMeter, md.State.Value) : null,
                md.LoadState != null ? new MeterLoadState(md.LoadState.DateRead, md.LoadState.DateMeter, md.LoadState.Value) : null,
                md.PowerLimit != null ? new MeterPowerLimit(md.PowerLimit.DateRead, md.PowerLimit.DateMeter, md.PowerLimit.Value, md.PowerLimit.Duration) : null,
                md.TariffSchedule != null ? new MeterTariffSchedule(md.TariffSchedule.DateRead, md.TariffSchedule.DateMeter, md.TariffSchedule.Value) : null
            ));
        }
        /// <summary>
        /// The public archive methods below differ only in the MeterArchive kind they pass, which
        /// selects the archive file. The overloads that take a DateRange filter the loaded values.
        /// </summary>
        public IEnumerable<MeterArchiveValue> LoadMeterEnergyMonthArchive(string externalId, byte meterId, DateRange dateRange)
        {
            return LoadMeterArchive(externalId, meterId, MeterArchive.MonthEnergy, dateRange);
        }

        public IEnumerable<MeterArchiveValue> LoadMeterEnergyMonthArchive(string externalId, byte meterId)
        {
            return LoadMeterArchive(externalId, meterId, MeterArchive.MonthEnergy);
        }

        public void SaveMeterEnergyMonthArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values)
        {
            SaveMeterArchive(externalId, meterId, MeterArchive.MonthEnergy, values);
        }

        public IEnumerable<MeterArchiveValue> LoadMeterEnergyDayArchive(string externalId, byte meterId, DateRange dateRange)
        {
            return LoadMeterArchive(externalId, meterId, MeterArchive.DayEnergy, dateRange);
        }

        public IEnumerable<MeterArchiveValue> LoadMeterEnergyDayArchive(string externalId, byte meterId)
        {
            return LoadMeterArchive(externalId, meterId, MeterArchive.DayEnergy);
        }

        public void SaveMeterEnergyDayArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values)
        {
            SaveMeterArchive(externalId, meterId, MeterArchive.DayEnergy, values);
        }

        public IEnumerable<MeterArchiveValue> LoadMeterPowerProfileArchive(string externalId, byte meterId, DateRange dateRange)
        {
            return LoadMeterArchive(externalId, meterId, MeterArchive.PowerProfile, dateRange);
        }

        public IEnumerable<MeterArchiveValue> LoadMeterPowerProfileArchive(string externalId, byte meterId)
        {
            return LoadMeterArchive(externalId, meterId, MeterArchive.PowerProfile);
        }

        public void SaveMeterPowerProfileArchive(string externalId, byte meterId, IEnumerable<MeterArchiveValue> values)
        {
            SaveMeterArchive(externalId, meterId, MeterArchive.PowerProfile, values);
        }

        /// <summary>
        /// Filters lazily on the Time of each entry's ArchiveValue, not on DateRead or DateMeter. A
        /// null result passes through when nothing is stored.
        /// </summary>
        private IEnumerable<MeterArchiveValue> LoadMeterArchive(string externalId, byte meterId, MeterArchive archive, DateRange dateRange)
        {
            var ma = LoadMeterArchive(externalId, meterId, archive);
            if (ma == null)
            {
                return null;
            }
            return ma.Where(o => dateRange.ContainsDate(o.Value.Time));
        }

        /// <summary>
        /// Reads the file named after the local id, meter id and archive kind. For example, device
        /// 7, meter 2 and the day archive give 7_2_a_2 in partition 0. Returns null for an unknown
        /// device, a missing file or null content.
        /// </summary>
        private IEnumerable<MeterArchiveValue> LoadMeterArchive(string externalId, byte meterId, MeterArchive archive)
        {
            EnshureIdsLoaded();
            if (!_dictExternalIds2Ids.TryGetValue(externalId, out int id))
            {
                return null;
            }

            var path = GetDeviceMeterArchiveFilePath(id, meterId, archive);
            if (!File.Exists(path))
            {
                return null;
            }

            var str = File.ReadAllText(path);
            var dtos = _metersArchiveSerializationService.Deserialize(str);
            if (dtos == null)
            {
                return null;
            }

            return dtos.Select(o => new MeterArchiveValue(o.DateRead, o.DateMeter, o.Value));
        }

        /// <summary>
        /// Overwrites the archive file with exactly the given values. A null list is written as an
        /// empty list, and an unregistered device throws.
        /// </summary>
        private void SaveMeterArchive(string externalId, byte meterId, MeterArchive archive, IEnumerable<MeterArchiveValue> values)
        {
            EnshureIdsLoaded();
            if (!_dictExternalIds2Ids.TryGetValue(externalId, out int id))
            {
                throw new ArgumentException("Device not found", nameof(externalId));
            }
            var dtos = (values ?? new List<MeterArchiveValue>()).Select(v => new MeterArchiveValueDto { DateRead = v.DateRead, DateMeter = v.DateMeter, Value = v.Value }).ToList();
            var str = _metersArchiveSerializationService.Serialize(dtos);
            var path = GetDeviceMeterArchiveFilePath(id, meterId, archive);
            EnshurePathExists(path);
            File.WriteAllText(path, str);
        }

        /// <summary>
        /// Loads the id map once per instance with a check, lock and recheck, so later calls skip
        /// the lock. A missing file yields empty maps with _maxId left at 0. A file with repeated
        /// external ids or repeated ids throws and leaves the maps null, so the next call tries
        /// again.
        /// </summary>
        private void EnshureIdsLoaded()
        {
            if (_dictExternalIds2Ids == null)
            {
                lock (_lock)
                {
                    if (_dictExternalIds2Ids == null)
                    {
                        var fileName = GetAbsFilePath(ID_MAP_FILE_NAME);
                        // Creates the store directory as a side effect of the first load, even if
                        // nothing is written afterwards.
                        EnshurePathExists(fileName);
                        if (!File.Exists(fileName))
                        {
                            _dictExternalIds2Ids = new Dictionary<string, int>();
                            _dictIds2ExternalIds = new Dictionary<int, string>();
                            return;
                        }

                        var content = File.ReadAllText(fileName);
                        var dtos = _deviceIdsSerializationService.Deserialize(content);
                        // Both uniqueness checks run before the dictionaries are built, so a bad
                        // file produces a message naming the map file instead of a duplicate-key
                        // error from ToDictionary.
                        if (dtos.Count != dtos.Select(r => r.ExternalId).Distinct().Count())
                        {
                            throw new Exception(ID_MAP_FILE_NAME + ": ExternalId is not unique");
                        }
                        if (dtos.Count != dtos.Select(r => r.Id).Distinct().Count())
                        {
                            throw new Exception(ID_MAP_FILE_NAME + ": Id is not unique");
                        }

                        var devIds = _deviceIdsSerializationService.Deserialize(content);
                        _dictExternalIds2Ids = devIds.ToDictionary(r => r.ExternalId, r => r.Id);
                        _dictIds2ExternalIds = devIds.ToDictionary(r => r.Id, r => r.ExternalId);
                        // New ids continue above the largest stored id, even if lower ids are
                        // unused.
                        _maxId = dtos.Max(r => r.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the parent directory of a file path if it is absent. CreateDirectory also
        /// creates any missing ancestors.
        /// </summary>
        private void EnshurePathExists(string absFilePath)
        {
            var dir = Path.GetDirectoryName(absFilePath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Store-level file path: root/storeId/name.
        /// </summary>
        private string GetAbsFilePath(string relativePath)
        {
            return Path.Combine(GetPath(), _storeId, relativePath); 
        }

        /// <summary>
        /// Per-device file path: root/storeId/partition/name. For example, id 250 gives
        /// root/storeId/2/name.
        /// </summary>
        private string GetDeviceAbsFilePath(int id, string relativePath)
        {
            return Path.Combine(GetPath(), _storeId, $"{GetPartition(id)}", relativePath);
        }

        /// <summary>
        /// Does no locking itself. Its only caller, SaveDevices, holds _lock.
        /// </summary>
        private int GenerateNextId()
        {
            return ++_maxId;
        }

        /// <summary>
        /// For example, id 5 gives 5_config in partition 0.
        /// </summary>
        private string GetDeviceConfigFilePath(int id)
        {
            return GetDeviceAbsFilePath(id, $"{id}_config");
        }

        /// <summary>
        /// For example, id 130 gives 130_meters_data in partition 1.
        /// </summary>
        private string GetDeviceMeterDataFilePath(int id)
        {
            return GetDeviceAbsFilePath(id, $"{id}_meters_data");
        }

        /// <summary>
        /// The archive number in the file name is the enum's byte value, so existing files depend
        /// on those numbers staying fixed.
        /// </summary>
        private string GetDeviceMeterArchiveFilePath(int id, byte meterId, MeterArchive archive)
        {
            return GetDeviceAbsFilePath(id, $"{id}_{meterId}_a_{(byte)archive}");
        }

        /// <summary>
        /// Integer division: 99 gives 0, 100 gives 1, and 250 gives 2.
        /// </summary>
        private int GetPartition(int id)
        {
            return id / MAX_DIR_DEVICES; //id floor
        }

        /// <summary>
        /// These byte values appear in archive file names.
        /// </summary>
        private enum MeterArchive : byte
        {
            MonthEnergy = 1,
            DayEnergy = 2,
            PowerProfile = 3
        }

        /// <summary>
        /// Builds the root once as the user data path plus Data/Scef, using the same check, lock
        /// and recheck as the id map.
        /// </summary>
        private string GetPath()
        {
            if (_path  == null)
            {
                lock (_lock)
                {
                    if (_path == null)
                    {
                        _path = Path.Combine(_environment.GetUserDataPath(), "Data", "Scef");
                    }
                }
            }
            return _path;
        }

        /// <summary>
        /// Loads the maps first when no other call has loaded the store yet.
        /// </summary>
        public int? ExternalId2Id(string externalId)
        {
            EnshureIdsLoaded();
            // Returns null for an unknown external id, where the save methods throw.
            if (_dictExternalIds2Ids.TryGetValue(externalId, out int id))
            {
                return id;
            }
            return null;
        }

        /// <summary>
        /// Reverse lookup through the second map. Returns null when the id is not in the loaded
        /// map.
        /// </summary>
        public string Id2ExternalId(int id)
        {
            EnshureIdsLoaded();
            if (_dictIds2ExternalIds.TryGetValue(id, out string externalId))
            {
                return externalId;
            }
            return null;
        }
    }
}
