using Syretec.PaD.Domain;
using Syretec.PaD.Services;
using Syretec.PaD.WebApp.Dto;
using System;

namespace ModemNotifications
{
  class ModemStatusNotifier : IModemsStatusesNotificationService
  {
    private readonly ModemHubs.StatusHub _modemsStatusesNotification;

    private readonly IDtoSerializationService _modemsStatusesSerializationService;

    public ModemStatusNotifier(ModemHubs.StatusHub modemsStatusesNotification, IDtoSerializationService modemsStatusesSerializationService)
    {
      // Both dependencies are required; construction fails on null.
      _modemsStatusesSerializationService = modemsStatusesSerializationService ?? throw new ArgumentNullException(nameof(modemsStatusesSerializationService));
      _modemsStatusesNotification = modemsStatusesNotification ?? throw new ArgumentNullException(nameof(modemsStatusesNotification));
    }

    /// <summary>
    /// Async void, so callers cannot await delivery; a failure is traced here. The status is sent
    /// together with its modem as one data object.
    /// </summary>
    public async void Changed(ModemStatus status)
    {
      try
      {
        await _modemsStatusesNotification.StatusChanged(_modemsStatusesSerializationService.Serialize(new ModemDto(status.Modem, status)));
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.TraceError(ex.ToString());
      }
    }
  }
}
