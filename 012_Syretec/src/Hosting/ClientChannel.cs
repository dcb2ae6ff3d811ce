using System.Collections.Generic;
using Syretec.ServerRouter.Description;

namespace Hosting
{
    /// <summary>
    /// The router's configuration: the server identifier handed to the protocols that announce
    /// one, and the external ports with their client types.
    /// </summary>
    internal class ClientChannel
    {
        /// <summary>
        /// One external port and the type of the devices that connect to it.
        /// </summary>
        public class MappingEntry
        {
            public int Port;
            public R2ClientType ClientType;
        }

        /// <summary>
        /// One client: its local port, and the identifier and password its device presents.
        /// </summary>
        public class ChannelRequest
        {
            public int Port;
            public string Identifier;
            public string Password;
        }

        private string configuration;

        public List<MappingEntry> Mappings { get; } = new List<MappingEntry>();

        public void Load(string configuration)
        {
            this.configuration = configuration ?? string.Empty;
        }

        public string GetConfiguration()
        {
            return configuration;
        }
    }
}
