/*
 * A request with no fields, answered by a read-only model holding the notification URI, ScsAsId
 * and username, set once through the constructor.
 */
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Queries.Scef
{
    public class ConnectionParamsQuery : IRequest<ConnectionParamsModel>
    {
    }

    public class ConnectionParamsModel
    {
        public ConnectionParamsModel(string notificationUri, string scsAsId, string username)
        {
            NotificationUri = notificationUri;
            ScsAsId = scsAsId;
            Username = username;
        }

        public string NotificationUri { get; }
        public string ScsAsId { get; }
        public string Username { get; }
    }
}
