using System.Collections.Generic;
using Syretec.LpWan.Configurator.Domain;

namespace Syretec.LpWan.Configurator.Repository
{
    /// <summary>The saved configuration templates, by their number.</summary>
    public interface IConfigurationTemplateRepository
    {
        List<ConfigurationTemplate> GetAll();
        ConfigurationTemplate GetById(int id);
        /// <summary>
        /// Assigns the template's id; any id it already carried is replaced.
        /// </summary>
        ConfigurationTemplate Add(ConfigurationTemplate template);
        void Delete(int id);
    }
}
