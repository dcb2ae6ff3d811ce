using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syretec.LpWan.Configurator.Domain;
using Syretec.LpWan.Configurator.Environment;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Serialization;

namespace Syretec.LpWan.Configurator.Repository
{
    /// <summary>Configuration templates as JSON files "{id}.json" in the Templates folder of the user data.</summary>
    public class ConfigurationTemplateFileRepository : IConfigurationTemplateRepository
    {
        private readonly IEnvironment _environment;
        private readonly ISerializationService<ConfigurationTemplate> _serializationService;
        /// <summary>
        /// One lock for every operation, so two Adds in this instance never pick the same id.
        /// </summary>
        private readonly object _lock = new object();

        public ConfigurationTemplateFileRepository(IEnvironment environment, ISerializationService<ConfigurationTemplate> serializationService)
        {
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
            _serializationService = serializationService ?? throw new ArgumentNullException(nameof(serializationService));
        }

        private string Folder => Path.Combine(_environment.GetUserDataPath(), "Templates");

        private string FileOf(int id) => Path.Combine(Folder, id + ".json");

        /// <summary>
        /// A missing folder yields no ids. Names that are not non-negative integers, such as
        /// "backup.json" or "-3.json", are skipped.
        /// </summary>
        private IEnumerable<int> Ids() => Directory.Exists(Folder)
            ? Directory.GetFiles(Folder, "*.json").Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f), out var id) ? id : -1).Where(id => id >= 0)
            : Enumerable.Empty<int>();

        public List<ConfigurationTemplate> GetAll()
        {
            // GetById takes the same lock again, which Monitor allows. One unreadable file fails
            // the whole list with TemplateLoadException.
            lock (_lock) return Ids().OrderBy(id => id).Select(GetById).ToList();
        }

        public ConfigurationTemplate GetById(int id)
        {
            lock (_lock)
            {
                var file = FileOf(id);
                if (!File.Exists(file)) throw new TemplateNotFoundException(id);
                try
                {
                    var template = _serializationService.Deserialize(File.ReadAllText(file));
                    // The id comes from the file name, never from the file content.
                    template.Id = id;
                    return template;
                }
                catch (Exception ex)
                {
                    // Read and parse errors are wrapped. A missing file was already reported as
                    // not found.
                    throw new TemplateLoadException(ex);
                }
            }
        }

        public ConfigurationTemplate Add(ConfigurationTemplate template)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Folder);
                // The new id is the highest plus one, or 1 when none exist. With 1, 2 and 5 on
                // disk, it is 6. After deleting 6, the next Add gets 6 again.
                template.Id = Ids().DefaultIfEmpty(0).Max() + 1;
                File.WriteAllText(FileOf(template.Id), _serializationService.Serialize(template));
                return template;
            }
        }

        public void Delete(int id)
        {
            lock (_lock)
            {
                var file = FileOf(id);
                if (!File.Exists(file)) throw new TemplateNotFoundException(id);
                File.Delete(file);
            }
        }
    }
}
