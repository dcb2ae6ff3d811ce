/*
 * Pairs a ConfigurationModel with a name and a numeric Id; the parameterless constructor leaves
 * all three unset, and the other sets name and model.
 */
namespace Syretec.LpWan.Configurator.Domain
{
    public class ConfigurationTemplate
    {
        public ConfigurationTemplate()
        {
        }

        public ConfigurationTemplate(string name, ConfigurationModel model)
        {
            Name = name;
            Model = model;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public ConfigurationModel Model { get; set; }
    }
}
