/*
 * Holds a starting version string and a list of target versions, each with its URL.
 */
namespace Syretec.LpWan.Configurator.Application.Queries
{
    using System.Collections.Generic;

    public class FirmwareUpdateBlock
    {
        public string From { get; set; }
        public List<VersionUrl> To { get; set; }
    }
}
