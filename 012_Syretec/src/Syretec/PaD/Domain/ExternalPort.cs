/*
 * Groups the clients served by one external port number under one client type, and computes the
 * counts of connected, unknown and remaining clients from that list on each read. GetClientTypes
 * returns the client types as a display list in which each label is the enum member name.
 */
using System.Collections.Generic;
using Syretec.PaD.Dto;
using Syretec.ServerRouter;
using Syretec.ServerRouter.Description;
using System.Linq;

namespace Syretec.PaD.Domain {
    /// <summary>
    /// Внешний порт.
    /// </summary>
    public class ExternalPort {
        private int _portNumber;
        private R2ClientType _clientType;
        /// <summary>
        /// Starts as an empty list, so a port made with the parameterless constructor can be
        /// counted at once. The other constructor and the setter store the caller's list reference,
        /// so the port and the caller share one list.
        /// </summary>
        private List<Client> _clients = new List<Client>();

        public ExternalPort() {

        }

        /// <summary>
        /// Stores clients as given, with no copy and no null replacement.
        /// </summary>
        public ExternalPort(int portNumber, R2ClientType clientType, List<Client> clients) {
            PortNumber = portNumber;
            ClientType = clientType;
            Clients = clients;
        }

        public int PortNumber {
            get { return _portNumber; }
            set { _portNumber = value; }
        }

        public R2ClientType ClientType {
            get { return _clientType; }
            set {
                _clientType = value;
            }
        }

        public List<Client> Clients {
            get { return _clients; }
            set { _clients = value; }
        }

        /// <summary>
        /// Counts clients that are Connected or Transmitting, the same rule as Client.IsConnected.
        /// It enumerates the list again on every read.
        /// </summary>
        public int ConnectedClientsCount {
            get { return Clients.Count(c => c.Status == EClientStatus.Connected || c.Status == EClientStatus.Transmitting); }
        }

        public int UnknownClientsCount {
            get { return Clients.Count(c => c.Status == EClientStatus.Unknown); }
        }

        /// <summary>
        /// Found by subtraction, so it covers every client that is neither connected nor Unknown,
        /// such as WaitConnection and Error. For example, 10 clients with 4 connected and 1 unknown
        /// give 10 - 4 - 1 = 5. Each read walks the list three times.
        /// </summary>
        public int DisconnectedClientsCount {
            get { return Clients.Count() - ConnectedClientsCount - UnknownClientsCount; }
        }

        /// <summary>
        /// Builds a new list on each call, in the order written here. The display label and the
        /// name field both equal the enum member name, including the Cyrillic members.
        /// </summary>
        public static List<EnumValueNameDto> GetClientTypes() {
            var statuses = new List<EnumValueNameDto> {
                new EnumValueNameDto((int) R2ClientType.M250Old, "M250Old", R2ClientType.M250Old.ToString()),
                new EnumValueNameDto((int) R2ClientType.ANCOM, "ANCOM", R2ClientType.ANCOM.ToString()),
                new EnumValueNameDto((int) R2ClientType.DIRECT, "DIRECT", R2ClientType.DIRECT.ToString()),
                new EnumValueNameDto((int) R2ClientType.НЗИФC102, "НЗИФC102", R2ClientType.НЗИФC102.ToString()),
                new EnumValueNameDto((int) R2ClientType.CENC, "CENC", R2ClientType.CENC.ToString()),
                new EnumValueNameDto((int) R2ClientType.НЗИФУСД204, "НЗИФУСД204", R2ClientType.НЗИФУСД204.ToString()),
                new EnumValueNameDto((int) R2ClientType.МЕРКУРИЙ228, "МЕРКУРИЙ228", R2ClientType.МЕРКУРИЙ228.ToString()),
                new EnumValueNameDto((int) R2ClientType.PGC02, "PGC02", R2ClientType.PGC02.ToString()),
                new EnumValueNameDto((int) R2ClientType.НЗИФУСД203, "НЗИФУСД203", R2ClientType.НЗИФУСД203.ToString()),
                new EnumValueNameDto((int) R2ClientType.УСПДCD100, "УСПДCD100", R2ClientType.УСПДCD100.ToString()),
                new EnumValueNameDto((int) R2ClientType.ТЕЛЕОФИСWRX, "ТЕЛЕОФИСWRX", R2ClientType.ТЕЛЕОФИСWRX.ToString()),
                new EnumValueNameDto((int) R2ClientType.R2, "R2", R2ClientType.R2.ToString()),
                new EnumValueNameDto((int) R2ClientType.Taipit, "Taipit", R2ClientType.Taipit.ToString()),
                new EnumValueNameDto((int) R2ClientType.MercuryNBIOT, "MercuryNBIOT", R2ClientType.MercuryNBIOT.ToString()),
                new EnumValueNameDto((int) R2ClientType.МЕРКУРИЙGPRS, "МЕРКУРИЙGPRS", R2ClientType.МЕРКУРИЙGPRS.ToString()),
                new EnumValueNameDto((int) R2ClientType.SprutNet, "SprutNet", R2ClientType.SprutNet.ToString()),
                new EnumValueNameDto((int) R2ClientType.MercuryGPRS2SIM, "MercuryGPRS2SIM", R2ClientType.MercuryGPRS2SIM.ToString())
            };
            return statuses;
        }
    }

}
