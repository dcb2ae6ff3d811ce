/*
 * Contract with two notifications, one for a changed Client and one for a ClientsCountDto of
 * counters.
 */
using Syretec.PaD.Domain;

namespace ClientNotifications2
{
    internal interface IClientNotifier
    {
        void Changed(Client client);
        void NotifyClientsCount(ClientsCountDto counters);
    }
}
