/*
 * Handles a meter time read without any device call of its own: it sends a state read command for
 * the same device and meter through the mediator and awaits it. The meter's date reaches storage
 * through the state handler's UpdateMeterState, and validation or read errors come from that
 * handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Syretec.Channels.Nidd;
using Syretec.LpWan.Configurator.Options;
using Syretec.LpWan.Configurator.Repository.Scef;
using Syretec.LpWan.Configurator.Services;
using Syretec.Types.Log;
using MediatR;
using Microsoft.Extensions.Options;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class DeviceReadMeterTimeHandler : DeviceReadCommand, IRequestHandler<DeviceReadMeterTimeCommand>
    {
        private readonly IMediator _mediator;

        public DeviceReadMeterTimeHandler(IConnectionStorage connectionStorage,
            IDeviceProxyServiceFactory deviceProxyServiceFactory,
            INotificationsListenerService notificationsListenerService,
            IOptions<ConnectionOptions> connectionOptions,
            ILog log,
            IMediator mediator) : base(connectionStorage, deviceProxyServiceFactory, notificationsListenerService, connectionOptions, log)
        {
            // The mediator is the only dependency this handler calls, so a null one is rejected at
            // construction.
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        public async Task<Unit> Handle(DeviceReadMeterTimeCommand request, CancellationToken cancellationToken)
        {
            await _mediator.Send(new DeviceReadMeterStateCommand
            {
                Model = new DeviceReadMeterStateModel
                {
                    DeviceId = request.Model.DeviceId,
                    MeterId = request.Model.MeterId
                }
            });
            return Unit.Value;
        }
    }
}
