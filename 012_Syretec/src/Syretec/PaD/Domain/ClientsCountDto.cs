/*
 * Carries four integer counts for one port (connected, disconnected and unknown clients, keyed by
 * port number) as a flat object with public setters, built either value by value or copied from an
 * ExternalPort through FromExternalPort.
 */
namespace Syretec.PaD.Domain
{
    public class ClientsCountDto
    {
        public ClientsCountDto() { }

        public ClientsCountDto(int portNumber, int connectedClientsCount, int disconnectedClientsCount, int unknownClientsCount)
        {
            PortNumber = portNumber;
            ConnectedClientsCount = connectedClientsCount;
            DisconnectedClientsCount = disconnectedClientsCount;
            UnknownClientsCount = unknownClientsCount;
        }

        /// <summary>
        /// Copies the port's four int values at call time, so later changes to the port don't show
        /// in the result; a null port throws NullReferenceException on the first property read.
        /// </summary>
        public static ClientsCountDto FromExternalPort(ExternalPort port)
        {
            return new ClientsCountDto(port.PortNumber, port.ConnectedClientsCount, port.DisconnectedClientsCount, port.UnknownClientsCount);
        }

        public int PortNumber { get; set; }

        public int ConnectedClientsCount { get; set; }

        public int DisconnectedClientsCount { get; set; }

        public int UnknownClientsCount { get; set; }
    }
}
