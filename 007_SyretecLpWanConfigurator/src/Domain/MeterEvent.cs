/*
 * Identifies one meter event by its journal type and byte event code.
 */
using Inc = Syretec.Mercury.LpWan.Protocol;

namespace Syretec.LpWan.Configurator.Domain
{
    public class MeterEvent
    {
        public Inc.JournalType JournalType { get; set; }
        public byte EventCode { get; set; }
    }
}
