/*
 * Mutable row for one external port in a data snapshot, holding its number, client type and client
 * list. EnforceConstraints in the initializer reassigns Clients wholesale through the public
 * setter.
 */
using System.Collections.Generic;

namespace Syretec.PaD.Repository
{
    using Syretec.ServerRouter.Description;

    public class ExternalPortRow
    {
        private int _portNumber;
        private R2ClientType _clientType;
        private List<ClientRow> _clients;

        /// <summary>
        /// Assigns through the properties and keeps the given client list reference without a null
        /// check.
        /// </summary>
        public ExternalPortRow(int portNumber, R2ClientType clientType, List<ClientRow> clients)
        {
            PortNumber = portNumber;
            ClientType = clientType;
            Clients = clients;
        }

        public int PortNumber
        {
            get { return _portNumber; }
            set { _portNumber = value; }
        }

        public R2ClientType ClientType
        {
            get { return _clientType; }
            set { _clientType = value; }
        }

        public List<ClientRow> Clients
        {
            get { return _clients; }
            set { _clients = value; }
        }
    }
}
