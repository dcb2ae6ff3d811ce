/*
 * A plain pair of name and value strings, used for MeterParams.Extra entries.
 */
namespace Syretec.LpWan.Configurator.Domain
{
    public class NameValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
