/*
 * Sends configuration-apply progress to ConfigurationApplyProgressHub, which emits the whole
 * ProgressOperation collection as one "Changed" message to the calling client. Nothing is sent
 * while the hub's Clients is null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.WebApp.Hubs;

namespace Syretec.LpWan.Configurator.WebApp.Services
{
    /// <summary>
    /// Сервис для оповещения об изменениях в операции конфигурации
    /// </summary>
    public class SignalRMultiOperationsProgressNotificationService : IMultiOperationsProgressNotificationService
    {
        private readonly ConfigurationApplyProgressHub _configurationApplyProgressHub;

        public SignalRMultiOperationsProgressNotificationService(ConfigurationApplyProgressHub configurationApplyProgressHub)
        {
            _configurationApplyProgressHub = configurationApplyProgressHub ?? throw new ArgumentNullException(nameof(configurationApplyProgressHub));
        }

        public async Task ChangedAsync(IEnumerable<ProgressOperation> progress)
        {
            // A null or empty sequence is passed through as given, because no checks are made
            // here.
            await _configurationApplyProgressHub.ChangedAsync(progress);
        }
    }
}
