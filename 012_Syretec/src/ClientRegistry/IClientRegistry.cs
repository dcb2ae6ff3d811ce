/*
 * Contract for registering, updating, moving, removing and clearing clients keyed by external and
 * local port numbers. Each operation except Clear reports its outcome through an out ResultCode
 * rather than a return value.
 */
using System;
using Syretec.ServerRouter.Description;
using ResultCodes;

namespace ClientRegistry
{
    internal interface IClientRegistry
    {
        void RegisterClient(out ResultCode result, Int32 externalPort, R2ClientType clientType);
        void UnregisterClient(out ResultCode result, Int32 externalPort);
        void UpdateClient(out ResultCode result, Int32 externalPort, Int32 localPort, string serialNumber, string @params);
        void MoveClient(out ResultCode result, Int32 localPort, Int32 newLocalPort);
        void Clear();
    }
}
