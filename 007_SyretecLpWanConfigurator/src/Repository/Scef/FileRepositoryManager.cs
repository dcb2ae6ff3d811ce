/*
 * Hands out one file repository per store id, creating it on first request with the shared
 * environment and serializers. It caches the repository in a dictionary until Close removes it.
 * Both operations lock on the manager instance, so lookup, creation and removal do not interleave.
 * After Close, the next GetOrCreate for the same id builds a fresh repository that reloads its id
 * map from disk.
 */
using Syretec.LpWan.Configurator.Environment;
using Syretec.LpWan.Configurator.Serialization;
using System.Collections.Generic;
using System;

namespace Syretec.LpWan.Configurator.Repository.Scef
{
    public class FileRepositoryManager : IRepositoryManager
    {
        private readonly IEnvironment _environment;
        private readonly ISerializationService<List<DeviceIdDto>> _deviceIdsSerializationService;
        private readonly ISerializationService<DeviceConfigDto> _deviceConfigSerializationService;
        private readonly ISerializationService<List<MeterDataDto>> _metersDataSerializationService;
        private readonly ISerializationService<List<MeterArchiveValueDto>> _metersArchiveSerializationService;

        /// <summary>
        /// Maps store id to repository, using the dictionary's default ordinal, case-sensitive
        /// string comparison.
        /// </summary>
        private readonly Dictionary<string, IRepository> _dictRepositories = new Dictionary<string, IRepository>();

        public FileRepositoryManager(IEnvironment environment, ISerializationService<List<DeviceIdDto>> deviceIdsSerializationService, ISerializationService<DeviceConfigDto> deviceConfigSerializationService, ISerializationService<List<MeterDataDto>> metersDataSerializationService, ISerializationService<List<MeterArchiveValueDto>> metersArchiveSerializationService)
        {
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
            _deviceIdsSerializationService = deviceIdsSerializationService ?? throw new ArgumentNullException(nameof(deviceIdsSerializationService));
            _deviceConfigSerializationService = deviceConfigSerializationService ?? throw new ArgumentNullException(nameof(deviceConfigSerializationService));
            _metersDataSerializationService = metersDataSerializationService ?? throw new ArgumentNullException(nameof(metersDataSerializationService));
            _metersArchiveSerializationService = metersArchiveSerializationService ?? throw new ArgumentNullException(nameof(metersArchiveSerializationService));
        }

        /// <summary>
        /// An unknown store id is ignored. Removal only drops the cache entry: the files stay on
        /// disk, and callers still holding the removed instance are not affected.
        /// </summary>
        public void Close(string storeId)
        {
            lock (this)
            {
                if (_dictRepositories.ContainsKey(storeId))
                {
                    _dictRepositories.Remove(storeId);
                }
            }
        }

        /// <summary>
        /// Repeated calls with the same id return the same instance until Close. A null id fails in
        /// the dictionary lookup, and a blank one fails in the FileRepository constructor, before
        /// anything is cached.
        /// </summary>
        public IRepository GetOrCreate(string storeId)
        {
            lock (this)
            {
                if (!_dictRepositories.TryGetValue(storeId, out IRepository repository))
                {
                    repository = new FileRepository(_environment, storeId, _deviceIdsSerializationService, _deviceConfigSerializationService, _metersDataSerializationService, _metersArchiveSerializationService);
                    _dictRepositories.Add(storeId, repository);
                }
                return repository;
            }
        }
    }
}
