/*
 * Passes percentage progress of module firmware updates to PercentsProgressHub, which emits it as
 * a "Changed" message to the calling client. The class implements two notification interfaces, and
 * its only method forwards each PercentProgress unchanged.
 */
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.WebApp.Hubs;
using System;
using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.WebApp.Services
{
    /// <summary>
    /// Сервис для оповещения об изменениях в процессе обновления прошивки модуля
    /// </summary>
    public class SignalRModuleFirmwareUpdateProgressService : IModuleFirmwareUpdateProgressService, IPercentsProgressNotificationService
    {
        private readonly PercentsProgressHub _percentsProgressHub;

        public SignalRModuleFirmwareUpdateProgressService(PercentsProgressHub percentsProgressHub)
        {
            // Throwing ArgumentNullException on a null hub keeps the field non-null afterwards.
            _percentsProgressHub = percentsProgressHub ?? throw new ArgumentNullException(nameof(percentsProgressHub));
        }

        public async Task ChangedAsync(PercentProgress progress)
        {
            await _percentsProgressHub.ChangedAsync(progress);
        }
    }
}
