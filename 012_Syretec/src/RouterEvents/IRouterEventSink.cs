/*
 * Contract for reporting a ClientEventArgs per external and local port, an EClientStatus with
 * client and security info per local port, and a client type for an external port.
 */
using Syretec.ServerRouter;
using Syretec.ServerRouter.Description;

namespace RouterEvents
{
    internal interface IRouterEventSink
    {
        void ReportClientEvent(int externalPort, ClientEventArgs clientEvent, int localPort);
        void ReportStatus(EClientStatus eClientStatus, string clientInfo, string securityInfo, int localPort);
        void ReportClientType(R2ClientType clientType, int externalPort, string clientId, string clientInfo, string securityInfo);
    }
}
