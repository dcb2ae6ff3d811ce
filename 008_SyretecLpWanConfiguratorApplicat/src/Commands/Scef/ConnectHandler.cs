/*
 * Opens an SCEF session. The client first checks the credentials and ScsAsId. The connection
 * parameters are then stored as the session, configurations are loaded by sending
 * ConfigurationsReadCommand, and the notification listener is started on the given URI.
 * OpenSession must come before the read, because ConfigurationsReadHandler throws when no session
 * is open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Domain.Scef;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services.Scef;
using Syretec.Channels.Nidd;
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class ConnectHandler : IRequestHandler<ConnectCommand>
    {
        private readonly IClientFactory _clientFactory;
        private readonly IConnectionStorage _connectionStorage;
        private readonly INotificationsListenerService _notificationsListenerService;
        private readonly IMediator _mediator;

        public ConnectHandler(IClientFactory clientFactory, 
            IConnectionStorage connectionStorage, 
            INotificationsListenerService notificationsListenerService,
            IMediator mediator)
        {
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
            _notificationsListenerService = notificationsListenerService ?? throw new ArgumentNullException(nameof(notificationsListenerService));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        public async Task<Unit> Handle(ConnectCommand r, CancellationToken cancellationToken)
        {
            var client = _clientFactory.CreateClient(r.Model.Username, r.Model.Password);
            // A failed check throws before OpenSession, so no session is stored for bad
            // credentials.
            if (!await client.CheckConnectionAsync(r.Model.ScsAsId))
            {
                throw new Exception("Неверные учётные данные или ScsAsId не существует");
            }

            _connectionStorage.OpenSession(new ConnectionParams(r.Model.NotificationUri, 
                r.Model.ScsAsId, 
                r.Model.Username, 
                r.Model.Password));

            await _mediator.Send(new ConfigurationsReadCommand());

            // The listener starts last. If the configuration read throws, the session stays open
            // but the listener is not started.
            await _notificationsListenerService.StartListenerAsync(new[]{ r.Model.NotificationUri });

            return Unit.Value;
        }
    }
}
