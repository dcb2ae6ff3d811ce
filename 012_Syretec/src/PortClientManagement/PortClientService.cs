/*
 * Keeps external ports and their clients in step across a local repository, a client registry, a
 * serialized backup file and client-count notifications. Each public operation logs its arguments
 * and checks the repository for conflicts such as used port numbers, duplicate serial numbers and
 * trial limits. It then calls the registry, which reports through an out ResultCode, and updates
 * the repository in an order that keeps the two matching on failure. Most operations end with
 * SaveBackup and, for client operations, a clients-count notification. Any exception is logged and
 * rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using App.Connections;
using App.Logging;
using App.Mapping;
using App.Messaging2;
using App.Profiles;
using App.Routing;
using App.Scheduling;
using App.Sessions;
using App.Storage;
using App.Validation;
using ClientNotifications2;
using ClientRegistry;
using DtoSerialization;
using Syretec.PaD.Configuration;
using Syretec.PaD.Domain;
using Syretec.PaD.Exceptions;
using Syretec.PaD.Logging;
using Syretec.PaD.Repository;
using Syretec.PaD.UseCases;
using Syretec.PaD.WebApp.Syretec.PaD.Services;
using ResultCodes;

namespace PortClientManagement
{
    /// <summary>
    /// Port numbers share one space: a number used as an external port cannot be a client's local
    /// port, and the reverse. CreateExternalPort, CreateClient and AcceptUnknownClient each check
    /// both directions.
    /// </summary>
    class PortClientService : IUserUseCases
    {
        private readonly IDataStorage _repository;
        private readonly IClientRegistry _executor;
        private readonly ILogger _log;
        private readonly IFileStore _backupFileWritter;
        private readonly IDtoSerializer<DataSnapshot> _serializer;
        private readonly IClientNotifier _informer;
        private readonly ITrialVersionService _trialVersionService;
        
        /// <summary>
        /// All seven dependencies are required; a null argument throws ArgumentNullException naming
        /// that parameter, so the fields are never null afterwards.
        /// </summary>
        public PortClientService(IDataStorage repository, IClientRegistry executor, ILogger logger, IFileStore backupFileWritter, IDtoSerializer<DataSnapshot> serializer, IClientNotifier informer, ITrialVersionService trialVersionService)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _executor = executor ?? throw new ArgumentNullException(nameof(executor));
            _log = logger ?? throw new ArgumentNullException(nameof(logger));
            _backupFileWritter = backupFileWritter ?? throw new ArgumentNullException(nameof(backupFileWritter));
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            _informer = informer ?? throw new ArgumentNullException(nameof(informer));
            _trialVersionService = trialVersionService ?? throw new ArgumentNullException(nameof(trialVersionService));
        }

        #region Методы IUserUseCases

        #region Методы управления портами

        /// <summary>
        /// Checks run in this order: trial limit for the client type, a free external port number,
        /// then a number not in use as any client's local port. Only then is the port registered,
        /// and it is stored only after the registry returns Ok, so a rejected registration leaves
        /// the repository unchanged.
        /// </summary>
        public ExternalPort CreateExternalPort(int portNumber, Syretec.ServerRouter.Description.R2ClientType clientType)
        {
            // This prefix starts every log line of the call, so one operation's entries can be
            // grouped in the log.
            var methodName = $"{nameof(CreateExternalPort)} => ";
            _log.Info($"{methodName}{nameof(portNumber)} = {portNumber}, {nameof(clientType)} = {clientType.ToString()}");
            try
            {
                if (this. _trialVersionService.CanAddPort(clientType) == false)
                    throw new FieldMapper();

                if (_repository.FindExternalPortByPortNumber(portNumber) != null)
                    throw new LogWriter(portNumber);

                var exernalPort = new ExternalPort { PortNumber = portNumber, ClientType = clientType };
                var existingClient = _repository.FindClientByLocalPort(portNumber);
                if (existingClient != null)
                    throw new AppException($"Номер {portNumber} для создаваемого Внешнего порта невалиден, т.к. уже используется Клиентом '{existingClient.Name}' (SN:'{existingClient.SerialNumber}').");

                ResultCode result;
                // RegisterClient reports failure through the out ResultCode instead of throwing.
                // Any value other than Ok becomes a ConnectionFactory exception carrying the code
                // and the port.
                _executor.RegisterClient(out result, exernalPort.PortNumber, exernalPort.ClientType);
                if (result != ResultCode.Ok)
                    throw new ConnectionFactory(result, exernalPort);

                _repository.AddPort(exernalPort);

                // The backup runs after the repository add so the snapshot holds the new port.
                // SaveBackup rethrows its errors, so a backup failure reaches the caller even
                // though the port is already registered and stored.
                SaveBackup();

                _log.Info($"{methodName}Операция выполнена успеншо!");
                return exernalPort;
            }
            catch (Exception exc)
            {
                _log.Error(exc, $"{methodName}Выполнение операции завершилось с ошибкой!");
                throw;
            }
        }

        /// <summary>
        /// An unknown port number throws MessageQueue. The registry is unregistered first, and the
        /// repository entry is removed only after an Ok result. No clients-count notification is
        /// sent for port changes.
        /// </summary>
        public void DeleteExternalPort(int portNumber)
        {
            var methodName = $"{nameof(DeleteExternalPort)} => ";
            _log.Info($"{methodName}{nameof(portNumber)} = {portNumber}");
            try
            {
                var externalPort = _repository.FindExternalPortByPortNumber(portNumber);
                if (externalPort == null) throw new MessageQueue(portNumber);

                ResultCode result;
                _executor.UnregisterClient(out result, externalPort.PortNumber);
                if (result != ResultCode.Ok)
                    throw new InputValidator(result, externalPort.PortNumber);

                _repository.DeleteExternalPort(externalPort);
                SaveBackup();

                _log.Info($"{methodName}Операция выполнена успеншо!");
            }
            catch (Exception exc)
            {
                _log.Error(exc, $"{methodName}Выполнение операции завершилось с ошибкой!");
                throw;
            }
        }

        #endregion

        #region Методы управления клиентами

        /// <summary>
        /// The new client is validated against the repository and the target external port. It is
        /// then stored and pushed to the registry with UpdateClient. If the registry rejects it,
        /// the stored client is removed again before the error is thrown.
        /// </summary>
        public Client CreateClient(string clientName, string serialNumber, int localPort, int exernalPortNumber, string msisnd, string @params)
        {
            var methodName = $"{nameof(CreateClient)} => ";
            _log.Info($"{methodName}{nameof(clientName)} = {clientName}, {nameof(serialNumber)} = {serialNumber}, {nameof(localPort)} = {localPort}, {nameof(exernalPortNumber)} = {exernalPortNumber}");
            try
            {
                ExternalPort externalPort = null;
                // The requested local port must not already belong to a client; otherwise
                // SessionStore is thrown.
                if (_repository.FindClientByLocalPort(localPort) != null) throw new SessionStore(localPort);

                externalPort = _repository.FindExternalPortByPortNumber(exernalPortNumber);
                if (externalPort == null) throw new MessageQueue(exernalPortNumber);

                if (_trialVersionService.CanAddClient(externalPort) == false)
                    throw new FieldMapper();

                // On R2 ports uniqueness is by the serial number and params pair, so the same
                // serial with different params is allowed. Other port types require the serial
                // number alone to be unique.
                if (externalPort.ClientType == Syretec.ServerRouter.Description.R2ClientType.R2)
                {
                    if (_repository.FindClientBySerialNumberAndParams(serialNumber, @params) != null) throw new StorageWriter(serialNumber, @params);
                }
                else if (_repository.FindClientBySerialNumber(serialNumber) != null) throw new ProfileLoader(serialNumber);

                // A DIRECT port holds at most one client. For the message, the display name is
                // taken from GetClientTypes by matching the enum's numeric value; if no entry
                // matches, it falls back to the enum's ToString.
                if(externalPort.ClientType == Syretec.ServerRouter.Description.R2ClientType.DIRECT && externalPort.Clients.Any() == true)
                {
                    var clientType = ExternalPort.GetClientTypes().FirstOrDefault(ct => ct.Value == (int) externalPort.ClientType);
                    var clientTypeName = clientType == null ? externalPort.ClientType.ToString() : clientType.Name;
                    throw new ConfigurationException($"На внешнем порту создаётся клиент: \nТип внешнего порта — '{clientTypeName}'.\nНа порту, можно создать только одного клиента.");
                }

                // Mirror of the check in CreateExternalPort: the local port may not equal any
                // existing external port number.
                var existingExternalPort = _repository.FindExternalPortByPortNumber(localPort);
                if (existingExternalPort != null)
                    throw new AppException($"Номер {localPort} для создаваемого Клиента невалиден, т.к. уже используется Внешним портом '{existingExternalPort.PortNumber}' (тип: '{existingExternalPort.ClientType}').");

                // R2 clients need non-blank params. This check runs after the duplicate lookup, so
                // blank params are still passed to FindClientBySerialNumberAndParams first.
                if (externalPort.ClientType == Syretec.ServerRouter.Description.R2ClientType.R2 && string.IsNullOrWhiteSpace(@params))
                    throw new AppException("Укажите параметры обрудования для клиента, подключающегося к внешнему порту с типом оборудования R2!");

                // Params are kept only for R2 ports; for any other type they are stored as null
                // even if supplied, and that null is what goes to the registry.
                var result2 = new Client { Name = clientName, SerialNumber = serialNumber, LocalPort = localPort, MSISDN = msisnd, Params = externalPort.ClientType == Syretec.ServerRouter.Description.R2ClientType.R2 ? @params : null };
                // The client is added to the repository before the registry call, so the rollback
                // at the failure branch is needed to keep the two stores consistent.
                _repository.AddClient(externalPort, result2);

                ResultCode result;
                _executor.UpdateClient(out result, exernalPortNumber, result2.LocalPort, result2.SerialNumber, result2.Params);
                if (result != ResultCode.Ok)
                {
                    _repository.DeleteClient(result2);
                    throw new ConnectionPool(result, exernalPortNumber, result2);
                }

                SaveBackup();
                // The count is built from the externalPort instance read earlier, after AddClient
                // has attached the new client to it.
                _informer.NotifyClientsCount(ClientsCountDto.FromExternalPort(externalPort));
                _log.Info($"{methodName}Операция выполнена успеншо!");
                return result2;
            }
            catch (Exception exc)
            {
                _log.Error(exc, $"{methodName}Выполнение операции завершилось с ошибкой!");
                throw;
            }
        }

        /// <summary>
        /// The client is found by its current local port clientPort; localPort is the requested new
        /// value. A changed local port recreates the client; an unchanged one updates it in place.
        /// </summary>
        public Client UpdateClient(int clientPort, string clientName, string serialNumber, int localPort, string msisdn, string @params)
        {
            var methodName = $"{nameof(UpdateClient)} => ";
            _log.Info($"{methodName}{nameof(clientPort)} = {clientPort}, {nameof(clientName)} = {clientName}, {nameof(serialNumber)} = {serialNumber}, {nameof(localPort)} = {localPort}, {nameof(@params)} = {@params}");
            try
            {
                var client = _repository.FindClientByLocalPort(clientPort);
                if (client == null) throw new RequestRouter(clientPort);

                // The external port is looked up by the client's own ExternalPortNumber, and its
                // type decides which uniqueness and params rules apply.
                var externalPort = _repository.FindExternalPortByPortNumber(client.ExternalPortNumber);
                var isR2 = externalPort.ClientType == Syretec.ServerRouter.Description.R2ClientType.R2;

                if (isR2 && string.IsNullOrWhiteSpace(@params))
                    throw new AppException("Укажите параметры оборудования для клиента, подключающегося к внешнему порту с типом оборудования R2!");

                // The serial number is checked only when it changes, so keeping the client's own
                // serial never conflicts with itself.
                if (!isR2 && serialNumber != client.SerialNumber && _repository.FindClientBySerialNumber(serialNumber) != null)
                    throw new ProfileLoader(serialNumber);

                // The pair lookup may return this same client, so a match is a conflict only when
                // it is a different instance.
                if (isR2 && (serialNumber != client.SerialNumber || @params != client.Params))
                {
                    var existingClient = _repository.FindClientBySerialNumberAndParams(serialNumber, @params);
                    if (existingClient != null && existingClient != client) throw new StorageWriter(serialNumber, @params);
                }

                // Worked case: moving a client from 5001 to 5002 calls MoveClient(ext, 5001),
                // deletes the old record, adds a new Client with LocalPort 5002, then calls
                // UpdateClient(ext, 5002, serial, params).
                if (client.LocalPort != localPort)
                {
                    _log.Debug($"{methodName}Изменение локального порта клиента с '{client.LocalPort}' на '{localPort}'");
                    // The target local port must be free among clients before anything is changed
                    // in the registry.
                    if (_repository.FindClientByLocalPort(localPort) != null) throw new SessionStore(localPort);

                    ResultCode result;
                    _executor.MoveClient(out result, client.ExternalPortNumber, client.LocalPort);
                    if (result != ResultCode.Ok)
                        throw new JobScheduler(result, client.ExternalPortNumber, client.LocalPort);

                    _repository.DeleteClient(client);
                    _log.Debug($"{methodName}Клиент [Local Port: '{client.LocalPort}'] удалён из репозитория");

                    // A fresh Client instance is created, so the method returns a different object
                    // from the one found. Params are stored as given here.
                    client = new Client { LocalPort = localPort, Name = clientName, SerialNumber = serialNumber, MSISDN = msisdn, Params = @params };
                    _repository.AddClient(externalPort, client);

                    _executor.UpdateClient(out result, externalPort.PortNumber, client.LocalPort, client.SerialNumber, client.Params);
                    if (result != ResultCode.Ok)
                    {
                        // If the registry rejects the recreated client, only the newly added
                        // record is removed before ConnectionPool is thrown.
                        _repository.DeleteClient(client);
                        throw new ConnectionPool(result, externalPort.PortNumber, client);
                    }

                    _log.Debug($"{methodName}Клиент [Local Port: '{client.LocalPort}'] добавлен на внешний порт '{externalPort.PortNumber}'");
                }
                else
                {
                    // Same port: the registry is updated first, and the in-memory fields and
                    // repository are changed only after Ok. A rejection therefore leaves the
                    // stored client untouched.
                    _log.Debug($"{methodName}Локальный порт клиента не изменился, обновление параметров клиента");

                    ResultCode result;
                    _executor.UpdateClient(out result, client.ExternalPortNumber, localPort, serialNumber, @params);
                    if (result != ResultCode.Ok)
                        throw new ConnectionPool(result, client.ExternalPortNumber, new Client { Name = clientName, SerialNumber = serialNumber, LocalPort = localPort });

                    client.Name = clientName;
                    client.SerialNumber = serialNumber;
                    client.LocalPort = localPort;
                    client.MSISDN = msisdn;
                    client.Params = @params;
                    _repository.UpdateClient(client);
                    _log.Debug($"{methodName}Данные клиента обновлены в репозитории");
                }

                _log.Info($"{methodName}Операция выполнена успеншо!");
                SaveBackup();
                // The port is re-read from the repository so the count reflects the recreated or
                // updated client.
                _informer.NotifyClientsCount(ClientsCountDto.FromExternalPort(_repository.FindExternalPortByPortNumber(client.ExternalPortNumber)));
                return client;
            }
            catch (Exception exc)
            {
                _log.Error(exc, $"{methodName}Выполнение операции завершилось с ошибкой!");
                throw;
            }
        }

        /// <summary>
        /// Removal uses the registry's MoveClient call, the same call UpdateClient uses to take a
        /// client off its old local port. The repository record is deleted only after an Ok result.
        /// </summary>
        public void DeleteClient(int clientPort)
        {
            var methodName = $"{nameof(DeleteClient)} => ";
            _log.Info($"{methodName}{nameof(clientPort)} = {clientPort}");
            try
            {
                var client = _repository.FindClientByLocalPort(clientPort);
                if (client == null) throw new RequestRouter(clientPort);

                ResultCode result;
                _executor.MoveClient(out result, client.ExternalPortNumber, client.LocalPort);
                if (result != ResultCode.Ok)
                    throw new JobScheduler(result, client.ExternalPortNumber, client.LocalPort);

                _repository.DeleteClient(client);

                SaveBackup();
                // The port is read after the deletion so the notified count no longer includes
                // this client.
                _informer.NotifyClientsCount(ClientsCountDto.FromExternalPort(_repository.FindExternalPortByPortNumber(client.ExternalPortNumber)));

                _log.Info($"{methodName}Операция выполнена успеншо!");
            }
            catch (Exception exc)
            {
                _log.Error(exc, $"{methodName}Выполнение операции завершилось с ошибкой!");
                throw;
            }
        }

        /// <summary>
        /// Removes several clients, but only if every requested port is found. A single missing
        /// port aborts the whole call before any deletion.
        /// </summary>
        public void DeleteClients(int[] clientsPorts)
        {
            var methodName = $"{nameof(DeleteClients)} => ";
            _log.Info($"{methodName}{nameof(clientsPorts)} = [{string.Join(", ", clientsPorts)}]");
            try
            {
                // Duplicates are dropped first, e.g. [5001, 5001, 5002] becomes [5001, 5002], so
                // no client is deleted twice. An empty list returns without backup or
                // notification.
                var ports = clientsPorts.Distinct().ToList();
                if (ports.Count == 0)
                {
                    _log.Info(methodName + "Не выбран ни один клиент. Удаление не выполняется!");
                    return;
                }

                // Missing ports are collected rather than thrown one by one, so
                // ClientsNotFoundByPortNumbersException lists all of them.
                List<int> clientsPortsNotFind = new List<int>();
                ExternalPort externalPort = null;
                foreach(var clientPort in ports)
                {
                    var client = _repository.FindClientByLocalPort(clientPort);
                    if (client != null)
                    {
                        // Only the first found client's external port is kept, and the final
                        // notification covers that port only.
                        if (externalPort == null)
                            externalPort = _repository.FindExternalPortByPortNumber(client.ExternalPortNumber);
                    }
                    else clientsPortsNotFind.Add(clientPort);
                }
                if (clientsPortsNotFind.Any()) throw new ClientsNotFoundByPortNumbersException(clientsPortsNotFind.ToArray());

                // Each DeleteClient does its own registry call, backup and notification, and then
                // one more backup and notification follow. If a deletion fails partway, the
                // clients already deleted stay deleted.
                foreach (var p in ports) DeleteClient(p);

                SaveBackup();
                _informer.NotifyClientsCount(ClientsCountDto.FromExternalPort(externalPort));

                _log.Info(methodName + "Операция выполнена успеншо!");
            }
            catch (Exception exc)
            {
                _log.Error(exc, $"{methodName}Выполнение операции завершилось с ошибкой!");
                throw;
            }
        }

        /// <summary>
        /// Turns a pending unknown client, found by server port and equipment address, into a
        /// regular client. It uses the same checks as CreateClient, except that duplicate lookups
        /// ignore the unknown record itself.
        /// </summary>
        public Client AcceptUnknownClient(int serverPort, string equipmentAddress, string clientName, string serialNumber, int localPort, string msisdn, string @params)
        {
            var methodName = $"{nameof(AcceptUnknownClient)} => ";
            _log.Info($"{methodName}{nameof(serverPort)} = {serverPort}, {nameof(equipmentAddress)} = {equipmentAddress}, {nameof(clientName)} = {clientName}, {nameof(serialNumber)} = {serialNumber}, {nameof(localPort)} = {localPort}"
                + $", {nameof(msisdn)} = {msisdn}, {nameof(@params)} = {@params}");
            try
            {
                var unknownClient = _repository.FindUnknownClient(serverPort, equipmentAddress);
                if (unknownClient == null) throw new RequestRouter(serverPort, equipmentAddress);

                // The requested local port must not belong to any client.
                if (_repository.FindClientByLocalPort(localPort) != null) throw new SessionStore(localPort);

                var externalPort = _repository.FindExternalPortByPortNumber(serverPort);
                if (externalPort == null) throw new MessageQueue(serverPort);

                if (_trialVersionService.CanAddClient(externalPort) == false)
                    throw new FieldMapper();

                if (externalPort.ClientType == Syretec.ServerRouter.Description.R2ClientType.R2)
                {
                    var existingClientBySN_2 = _repository.FindClientBySerialNumberAndParams(serialNumber, @params);
                    // The reference comparison lets the lookup match the unknown record itself
                    // without counting as a conflict; any other match throws StorageWriter.
                    if (existingClientBySN_2 != null && existingClientBySN_2 != unknownClient) throw new StorageWriter(serialNumber, @params);
                }
                else
                {
                    var existingClientBySN_1 = _repository.FindClientBySerialNumber(serialNumber);
                    if (existingClientBySN_1 != null && existingClientBySN_1 != unknownClient) throw new ProfileLoader(serialNumber);
                }

                if (externalPort.ClientType == Syretec.ServerRouter.Description.R2ClientType.DIRECT && externalPort.Clients.Any() == true)
                {
                    var clientType = ExternalPort.GetClientTypes().FirstOrDefault(_ => _.Value == (int)externalPort.ClientType);
                    var clientTypeName = clientType == null ? externalPort.ClientType.ToString() : clientType.Name;
                    throw new ConfigurationException($"На внешнем порту создаётся клиент: \nТип внешнего порта — '{clientTypeName}'.\nНа порту, можно создать только одного клиента.");
                }

                var existingExternalPort = _repository.FindExternalPortByPortNumber(localPort);
                if (existingExternalPort != null)
                    throw new AppException($"Номер {localPort} для создаваемого Клиента невалиден, т.к. уже используется Внешним портом '{existingExternalPort.PortNumber}' (тип: '{existingExternalPort.ClientType}').");

                if(externalPort.ClientType == Syretec.ServerRouter.Description.R2ClientType.R2 && string.IsNullOrWhiteSpace(@params))
                    throw new AppException("Укажите параметры оборудования для клиента, подключающегося к внешнему порту с типом оборудования R2!");
                
                // The existing record is changed in place and set to WaitConnection. Unlike
                // CreateClient, Params are kept as given for every port type.
                unknownClient.Name = clientName;
                unknownClient.SerialNumber = serialNumber;
                unknownClient.LocalPort = localPort;
                unknownClient.MSISDN = msisdn;
                unknownClient.Status = Syretec.ServerRouter.EClientStatus.WaitConnection;
                unknownClient.Params = @params;
                // The repository accepts the record before the registry call; a non-Ok result
                // removes it with DeleteClient and throws ConnectionPool.
                _repository.AcceptUnknownClient(unknownClient);

                ResultCode result;
                _executor.UpdateClient(out result, externalPort.PortNumber, unknownClient.LocalPort, unknownClient.SerialNumber, unknownClient.Params);
                if (result != ResultCode.Ok)
                {
                    _repository.DeleteClient(unknownClient);
                    throw new ConnectionPool(result, externalPort.PortNumber, unknownClient);
                }

                SaveBackup();
                _informer.NotifyClientsCount(ClientsCountDto.FromExternalPort(externalPort));

                _log.Info($"{methodName}Операция выполнена успеншо!");
                return unknownClient;
            }
            catch (Exception exc)
            {
                _log.Error(exc, $"{methodName}Выполнение операции завершилось с ошибкой!");
                throw;
            }
        }

        /// <summary>
        /// Only the repository entry is removed: there is no registry call and no backup. The
        /// clients count is still sent for the server port.
        /// </summary>
        public void RejectUnknownClient(int serverPort, string equipmentAddress)
        {
            var methodName = $"{nameof(RejectUnknownClient)} => ";
            _log.Info($"{methodName}Начало выполнения операции.");
            try
            {
                var unknownClient = _repository.FindUnknownClient(serverPort, equipmentAddress);
                if (unknownClient == null) throw new RequestRouter(serverPort, equipmentAddress);

                _repository.DeleteUnknownClient(unknownClient);
                _informer.NotifyClientsCount(ClientsCountDto.FromExternalPort(_repository.FindExternalPortByPortNumber(serverPort)));

                _log.Info($"{methodName}Операция выполнена успеншо!");
            }
            catch (Exception exc)
            {
                _log.Error(exc, $"{methodName}Выполнение операции завершилось с ошибкой!");
                throw;
            }
        }

        #endregion

        #region Служебные методы

        /// <summary>
        /// Takes a snapshot of the whole repository, serializes it and writes it with WriteAll, so
        /// each backup replaces the data written by the previous one. Errors are logged here and
        /// rethrown, so the calling operation's catch logs them again.
        /// </summary>
        private void SaveBackup()
        {
            var methodName = $"{nameof(SaveBackup)} => ";
            _log.Info($"{methodName}Начало выполнения операции.");
            try
            {
                _log.Debug($"{methodName}>>>");

                // The snapshot is taken after the caller's repository change, so it includes that
                // change.
                var clients = _repository.ToDataSnapshot();
                _log.Debug($"{methodName}после извлечения из локального репозитория");
                _log.Debug($"{methodName}перед сериализацией данных в строку backup");

                var backup = _serializer.Serialize(clients);
                _log.Debug($"{methodName}после сериализации данных в строку backup");
                _log.Debug($"{methodName}перед записью резервной копии");

                this._backupFileWritter.WriteAll(backup);
                _log.Debug($"{methodName}после записи резервной копии");

                _log.Info($"{methodName}Операция выполнена успеншо!");

            }
            catch (Exception exc)
            {
                _log.Error(exc, $"{methodName}Выполнение операции завершилось с ошибкой!");
                throw;
            }
        }

        #endregion
        #endregion
    }
}
