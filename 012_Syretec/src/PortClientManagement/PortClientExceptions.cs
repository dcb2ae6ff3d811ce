using System;
using App.Errors;
using ResultCodes;
using Syretec.PaD.Domain;
using Syretec.PaD.Exceptions;

// The errors PortClientService throws. A missing port or client is a ServiceException (404 through
// JsonErrorAttribute); a refused request is an AppException (400).

namespace App.Mapping
{
    /// <summary>The trial version's limit of ports or clients is reached.</summary>
    internal class FieldMapper : AppException
    {
        public FieldMapper() : base("Достигнуто ограничение пробной версии") { }
    }
}

namespace App.Logging
{
    /// <summary>An external port with this number exists.</summary>
    internal class LogWriter : AppException
    {
        public LogWriter(int portNumber) : base($"Внешний порт {portNumber} уже существует") { }
    }
}

namespace App.Connections
{
    /// <summary>The router refused to open an external port.</summary>
    internal class ConnectionFactory : AppException
    {
        public ConnectionFactory(ResultCode result, ExternalPort port) : base($"Маршрутизатор не открыл внешний порт {port.PortNumber}: {result}") { }
    }

    /// <summary>The router refused a client on an external port.</summary>
    internal class ConnectionPool : AppException
    {
        public ConnectionPool(ResultCode result, int portNumber, Client client)
            : base($"Маршрутизатор не принял клиента '{client.Name}' (SN:'{client.SerialNumber}', порт {client.LocalPort}) на внешнем порту {portNumber}: {result}") { }
    }
}

namespace App.Messaging2
{
    /// <summary>No external port with this number.</summary>
    internal class MessageQueue : ServiceException
    {
        public MessageQueue(int portNumber) : base($"Внешний порт {portNumber} не найден") { }
    }
}

namespace App.Validation
{
    /// <summary>The router refused to close an external port.</summary>
    internal class InputValidator : AppException
    {
        public InputValidator(ResultCode result, int portNumber) : base($"Маршрутизатор не закрыл внешний порт {portNumber}: {result}") { }
    }
}

namespace App.Sessions
{
    /// <summary>A client uses this local port.</summary>
    internal class SessionStore : AppException
    {
        public SessionStore(int localPort) : base($"Локальный порт {localPort} уже используется") { }
    }
}

namespace App.Storage
{
    /// <summary>A client with this serial number and these equipment parameters exists.</summary>
    internal class StorageWriter : AppException
    {
        public StorageWriter(string serialNumber, string @params) : base($"Клиент с серийным номером '{serialNumber}' и параметрами '{@params}' уже существует") { }
    }
}

namespace App.Profiles
{
    /// <summary>A client with this serial number exists.</summary>
    internal class ProfileLoader : AppException
    {
        public ProfileLoader(string serialNumber) : base($"Клиент с серийным номером '{serialNumber}' уже существует") { }
    }
}

namespace App.Routing
{
    /// <summary>No client on this local port, or no unknown client at this address.</summary>
    internal class RequestRouter : ServiceException
    {
        public RequestRouter(int clientPort) : base($"Клиент на порту {clientPort} не найден") { }

        public RequestRouter(int serverPort, string equipmentAddress) : base($"Неизвестный клиент '{equipmentAddress}' на порту {serverPort} не найден") { }
    }
}

namespace App.Scheduling
{
    /// <summary>The router refused to move a client off its external port.</summary>
    internal class JobScheduler : AppException
    {
        public JobScheduler(ResultCode result, int portNumber, int localPort) : base($"Маршрутизатор не снял клиента с порта {localPort} на внешнем порту {portNumber}: {result}") { }
    }
}

namespace Syretec.PaD.Exceptions
{
    /// <summary>No clients on these local ports.</summary>
    internal class ClientsNotFoundByPortNumbersException : ServiceException
    {
        public ClientsNotFoundByPortNumbersException(int[] ports) : base($"Клиенты на портах {string.Join(", ", ports)} не найдены") { }
    }
}
