/*
 * Implements the progress notification service by passing each change to a ProgressHub from the
 * constructor, which sends it to the caller.
 */
using Syretec.LpWan.Configurator.Services;
using Syretec.LpWan.Configurator.WebApp.Hubs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Syretec.LpWan.Configurator.WebApp.Services
{
    public class SignalRProgressNotificationService : IProgressNotificationService
    {
        private readonly ProgressHub _progressHub;

        public SignalRProgressNotificationService(ProgressHub progressHub)
        {
            // A null hub fails here at construction, not at the first notification.
            _progressHub = progressHub ?? throw new ArgumentNullException(nameof(progressHub));
        }

        public async Task ChangedAsync(IEnumerable<ProgressOperation> progress)
        {
            await _progressHub.ChangedAsync(progress);
        }
    }
}
