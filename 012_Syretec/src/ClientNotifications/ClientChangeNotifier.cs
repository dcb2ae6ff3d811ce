/*
 * Pushes client changes and connected-client counts to a client hub, first serializing each object
 * with its matching injected serializer. Both sends are async void, so callers cannot await them,
 * and any exception from serializing or sending is traced rather than thrown.
 */
using Syretec.PaD.Domain;
using Syretec.PaD.Services;
using System;
using Client = Syretec.PaD.Domain.Client;

namespace ClientNotifications
{
  class ClientChangeNotifier : ClientNotifications2.IClientNotifier
  {
    private readonly ClientHubs.ClientHub _clientChangedNotificationService;

    private readonly IDtoSerializationService<Client> _clientSerializator;

    private readonly IDtoSerializationService<ClientsCountDto> _clientsCountDtoSerializator;

    public ClientChangeNotifier(ClientHubs.ClientHub clientChangedNotificationService, 
                                IDtoSerializationService<Client> clientSerializator,
                                IDtoSerializationService<ClientsCountDto> clientsCountDtoSerializator)
    {
      // All three dependencies are required, so a null argument fails construction at once rather
      // than at the first notification.
      _clientChangedNotificationService = clientChangedNotificationService ?? throw new ArgumentNullException(nameof(clientChangedNotificationService));
      _clientSerializator               = clientSerializator ?? throw new ArgumentNullException(nameof(clientSerializator));
      _clientsCountDtoSerializator      = clientsCountDtoSerializator ?? throw new ArgumentNullException(nameof(clientsCountDtoSerializator));
    }

    public async void Changed(Client client)
    {
      try
      {
        await _clientChangedNotificationService.ClientChanged(_clientSerializator.Serialize(client));
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.TraceError(ex.ToString());
      }
    }

    public async void NotifyClientsCount(ClientsCountDto dto)
    {
      try
      {
        // Uses the count serializer, not the client one, because each serializer is typed to its
        // own data object.
        await _clientChangedNotificationService.ConnectedClientsChanged(_clientsCountDtoSerializator.Serialize(dto));
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.TraceError(ex.ToString());
      }
    }
  }
}
