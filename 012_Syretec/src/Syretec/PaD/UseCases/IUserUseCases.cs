/*
 * Operations a user drives on external ports and clients. A client is identified by its local
 * port, so UpdateClient takes the current local port alongside a possibly new one, and
 * DeleteClients takes an array of them.
 */
using Syretec.PaD.Domain;
using Syretec.ServerRouter.Description;

namespace Syretec.PaD.UseCases
{
    public interface IUserUseCases
    {
        ExternalPort CreateExternalPort(int portNumber, R2ClientType clientType);
        Client CreateClient(string name, string serialNumber, int localPort, int externalPortNumber, string MSISDN, string @params);
        void DeleteExternalPort(int portNumber);
        Client UpdateClient(int currentLocalPort, string name, string serialNumber, int localPort, string MSISDN, string @params);
        void DeleteClient(int localPort);
        void DeleteClients(int[] localPorts);
        /// <summary>
        /// An unknown client is found by external port number and serial number, then given its
        /// name, serial number, local port, MSISDN and params.
        /// </summary>
        Client AcceptUnknownClient(
            int currentExternalPortNumber, 
            string currentSerialNumber, 
            string name,
            string serialNumber,
            int localPort,
            string msisdn,
            string @params);
        void RejectUnknownClient(int externalPortNumber, string serialNumber);
    }
}
