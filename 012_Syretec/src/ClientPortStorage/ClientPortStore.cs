/*
 * Keeps an in-memory register of external ports and their clients, held three ways: each
 * ExternalPort's own client list, the flat Clients list across all ports, and LocalPortRegister
 * keyed by local port. InitFromDataSnapshot fills these from a DataSnapshot, and ToDataSnapshot
 * writes the ports and their clients back out. Known clients enter all three through AddClient.
 * Unknown clients enter only the two lists through AddUnknownClient and reach the register later
 * through AcceptUnknownClient. Every method that changes the collections holds _globalLock while
 * doing so.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syretec.PaD.Domain;
using Syretec.PaD.Logging;
using Syretec.PaD.Repository;

// ReSharper disable once CheckNamespace
namespace ClientPortStorage
{
    internal class ClientPortStore : IDataStorage
    {
        private readonly ILogger _Logger;
        private readonly object _globalLock;
        private List<R2Profile> Packages;
        /// <summary>
        /// Maps a local port to its client for FindClientByLocalPort. Dictionary.Add throws on a
        /// duplicate local port, so each registered port must be unique.
        /// </summary>
        private readonly Dictionary<int, Client> LocalPortRegister;

        public ClientPortStore(ILogger logger)
        {
            _globalLock = new object();
            Packages = new List<R2Profile>();
            LocalPortRegister = new Dictionary<int, Client>();
            Clients = new List<Client>();
            ExternalPorts = new List<ExternalPort>();

            // A null logger is rejected, with the exception's parameter name read from the
            // resource table.
            _Logger = logger ?? throw new ArgumentNullException(Resources.ResourceDecoder.ReadStringAt(16726));
        }

        #region IDataStorage

        public List<Client> Clients { get; }

        public List<ExternalPort> ExternalPorts { get; }

        /// <summary>
        /// Appends to the existing collections rather than clearing them first, so a local port
        /// that is already registered makes the register Add throw.
        /// </summary>
        public void InitFromDataSnapshot(DataSnapshot snapshot)
        {
            lock (_globalLock)
            {
                foreach (var externalPortRow in snapshot.ExternalPorts)
                {
                    ExternalPorts.Add(new ExternalPort(externalPortRow.PortNumber, externalPortRow.ClientType, externalPortRow.Clients.Select(crow => new Client(crow.SerialNumber, crow.Name, crow.LocalPort, crow.MSISDN, crow.Params, string.Empty)).ToList()));
                    // Last() is the port added just above. Each loaded client is stamped with that
                    // port number, which the delete methods later use to find the port again.
                    ExternalPorts.Last().Clients.ForEach(c =>
                    {
                        c.ExternalPortNumber = ExternalPorts.Last().PortNumber;
                    });
                    Clients.AddRange(ExternalPorts.Last().Clients);
                }
                // Every loaded client is registered, whatever its LocalPort value, so two loaded
                // clients sharing a local port make Add throw.
                Clients.ForEach(c =>
                {
                    LocalPortRegister.Add(c.LocalPort, c);
                });
            }
        }
        public DataSnapshot ToDataSnapshot()
        {
            DataSnapshot res = null;
            lock (_globalLock)
            {
                res = new DataSnapshot()
                {
                    ExternalPorts = ExternalPorts.Select(p => new
                        ExternalPortRow(p.PortNumber, p.ClientType,
                        p.Clients.Where(c => c.LocalPort > 0).Select(c => new
                            ClientRow(c.SerialNumber, c.Name, c.LocalPort, c.MSISDN, c.Params)).ToList()))
                        .ToList()
                };
            }
            return res;
        }

        public void AddClient(ExternalPort externalPort, Client client)
        {
            lock (_globalLock)
            {
                client.ExternalPortNumber = externalPort.PortNumber;
                externalPort.Clients.Add(client);
                this.Clients.Add(client);
                LocalPortRegister.Add(client.LocalPort, client);
            }
        }

        /// <summary>
        /// Same as AddClient but without registering the local port, so FindClientByLocalPort
        /// returns null for this client until AcceptUnknownClient is called.
        /// </summary>
        public void AddUnknownClient(ExternalPort externalPort, Client client)
        {
            lock (_globalLock)
            {
                client.ExternalPortNumber = externalPort.PortNumber;
                externalPort.Clients.Add(client);
                this.Clients.Add(client);
            }
        }

        public void AddPort(ExternalPort externalPort)
        {
            lock (_globalLock)
            {
                ExternalPorts.Add(externalPort);
            }
        }

        public ExternalPort FindExternalPortByPortNumber(int portNumber)
        {
            return ExternalPorts.FirstOrDefault(ep => ep.PortNumber == portNumber);
        }

        public Client FindClientByLocalPort(int localPort)
        {
            Client c = null;
            // TryGetValue leaves c null when the port is not registered.
            LocalPortRegister.TryGetValue(localPort, out c);
            return c;
        }
        /// <summary>
        /// Searches clients of all ports and returns the first match in insertion order.
        /// </summary>
        public Client FindClientBySerialNumber(string serialNumber)
        {
            return Clients.FirstOrDefault(c => c.SerialNumber == serialNumber);
        }
        public Client FindClientBySerialNumberAndParams(string serialNumber, string @params)
        {
            return Clients.FirstOrDefault(c => c.SerialNumber == serialNumber && c.Params == @params);
        }

        /// <summary>
        /// Unlike FindClientBySerialNumber, this searches only the clients of one port, and it
        /// returns null when that port is not found.
        /// </summary>
        public Client FindUnknownClient(int externalPortNumber, string serialNumber)
        {
            var ep = FindExternalPortByPortNumber(externalPortNumber);
            if (ep == null)
                return null;
            return ep.Clients.Find(t => t.SerialNumber == serialNumber);
        }

        public void DeleteUnknownClient(Client client)
        {
            lock (_globalLock)
            {
                Clients.Remove(client);
                // Expects the client's port to still be in ExternalPorts, because the lookup
                // result is dereferenced directly.
                FindExternalPortByPortNumber(client.ExternalPortNumber).Clients.Remove(client);
            }
        }

        /// <summary>
        /// Only adds the register entry. The client should already be in the lists from
        /// AddUnknownClient, and its local port must not be registered yet, or Add throws.
        /// </summary>
        public void AcceptUnknownClient(Client client)
        {
            lock (_globalLock)
            {
                LocalPortRegister.Add(client.LocalPort, client);
            }
        }

        public void DeleteExternalPort(ExternalPort externalPort)
        {
            lock (_globalLock)
            {
                externalPort.Clients.ForEach(c =>
                {
                    if (c.LocalPort > 0)
                    {
                        LocalPortRegister.Remove(c.LocalPort);
                    }
                });
                // Matches by port number, so every client in the flat list stamped with this port
                // is dropped along with the port.
                Clients.RemoveAll(c => c.ExternalPortNumber == externalPort.PortNumber);
                ExternalPorts.Remove(externalPort);
            }
        }
        public void DeleteClient(Client client)
        {
            lock (_globalLock)
            {
                // Removes the entry for this local port whichever client object it holds. A
                // missing key is ignored.
                LocalPortRegister.Remove(client.LocalPort);
                this.Clients.Remove(client);
                FindExternalPortByPortNumber(client.ExternalPortNumber).Clients.Remove(client);
            }
        }

        public void UpdateClient(Client client)
        {
        }

        #endregion
    }
}
