/*
 * Holds a meter's write password and encryption password as separate strings.
 */
namespace Syretec.LpWan.Configurator.Domain
{
    public class MeterPasswords
    {
        public string Write { get; set; }
        public string Encrypt { get; set; }
    }
}
