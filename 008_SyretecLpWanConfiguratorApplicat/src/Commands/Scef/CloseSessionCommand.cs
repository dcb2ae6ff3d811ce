/*
 * Ends the current SCEF session. All notification subscriptions are removed, the notifications
 * listener is stopped, and the connection storage then closes the session. The work is done
 * synchronously and a completed task is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Syretec.LpWan.Configurator.Docs;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.Channels.Nidd;
using Syretec.LpWan.Configurator.Logging;
using Syretec.LpWan.Configurator.Domain;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    #region Model

    /// <summary>
    /// Carries no data; the handler acts only on the session state held by the connection storage
    /// and the notifications listener.
    /// </summary>
    public class CloseSessionCommand : IRequest { }

    #endregion

    #region Handler

    public class CloseSessionHandler:IRequestHandler<CloseSessionCommand, Unit>
    {
        private readonly IConnectionStorage _connectionStorage;
        private readonly INotificationsListenerService _notificationsListenerService;

        public CloseSessionHandler(IConnectionStorage connectionStorage, INotificationsListenerService notificationsListenerService)
        {
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
            _notificationsListenerService = notificationsListenerService ?? throw new ArgumentNullException(nameof(notificationsListenerService));
        }

        public Task<Unit> Handle(CloseSessionCommand r, CancellationToken cancellationToken)
        {
            // Subscriptions are dropped and the listener stopped before the session itself is
            // closed in the storage.
            _notificationsListenerService.UnsubscribeAll();
            _notificationsListenerService.StopListener();
            _connectionStorage.CloseSession();
            return Task.FromResult(Unit.Value);
        }
    }

    #endregion
}
