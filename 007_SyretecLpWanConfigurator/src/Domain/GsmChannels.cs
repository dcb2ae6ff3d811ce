/*
 * GSM settings: the main SIM selector, the timeout for returning to it, and the SIM list, which is
 * a public field rather than a property.
 */
using System.Collections.Generic;

namespace Syretec.LpWan.Configurator.Domain
{
    public class GsmChannels
    {
        public byte MainSim { get; set; }
        public ushort ReturnToMainTimeout { get; set; }
        
        public List<Sim> Sims = new List<Sim>();
    }
}
