using System.Collections.Generic;
using Syretec.PaD.Domain;

namespace Syretec.PaD.Repository
{
    /// <summary>
    /// Holds ports and clients in memory, and a DataSnapshot carries this state in and out.
    /// </summary>
    public interface IDataStorage
    {
        void InitFromDataSnapshot(DataSnapshot snapshot);
        DataSnapshot ToDataSnapshot();

        /// <summary>
        ///     Добавляет клиента к порту.
        /// </summary>
        /// <param name="externalPort">
        ///     Внешний порт. В объекте дожны быть заполнены поля <see cref="ExternalPort.Port" /> и <see cref="ExternalPort.ClientType" />.
        ///     Если порта ещё нет, то он будет создан.
        /// </param>
        void AddClient(ExternalPort externalPort, Client client);
        
        /// <summary>
        /// Unknown clients are kept apart from accepted ones until they are accepted or deleted.
        /// </summary>
        void AddUnknownClient(ExternalPort externalPort, Client client);
        void AddPort(ExternalPort port);
        List<Client> Clients { get; }
        List<ExternalPort> ExternalPorts { get; }
        ExternalPort FindExternalPortByPortNumber(int portNumber);
        Client FindClientByLocalPort(int localPort);
        Client FindClientBySerialNumber(string serialNumber);
        /// <summary>
        /// The serial number alone may match more than one client, so params narrows the match.
        /// </summary>
        Client FindClientBySerialNumberAndParams(string serialNumber, string @params);
        /// <summary>
        /// Looks a client up by external port number and serial number, the same pair used to
        /// accept or reject it.
        /// </summary>
        Client FindUnknownClient(int externalPortNumber, string serialNumber);
        void DeleteUnknownClient(Client client);
        /// <summary>
        /// Moves a client that was found as unknown into the regular client set.
        /// </summary>
        void AcceptUnknownClient(Client client);
        void DeleteExternalPort(ExternalPort externalPort);
        void DeleteClient(Client client);
        void UpdateClient(Client client);
    }
}
