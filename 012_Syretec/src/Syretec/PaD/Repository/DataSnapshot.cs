/*
 * Holds external port rows in a list that starts empty, so callers can add rows straight away.
 */
using System.Collections.Generic;

namespace Syretec.PaD.Repository
{
    public class DataSnapshot
    {
        public List<ExternalPortRow> ExternalPorts { get; set; }

        public DataSnapshot()
        {
            this.ExternalPorts = new List<ExternalPortRow>();
        }
    }
}
