/*
 * Holds the main and reserve data channel lists, which start as empty lists rather than null.
 */
using System.Collections.Generic;

namespace Syretec.LpWan.Configurator.Domain
{
    public class DataChannels
    {
        public List<DataChannel> Main { get; set; } = new List<DataChannel>();

        public List<DataChannel> Reserve { get; set; } = new List<DataChannel>();
    }
}
