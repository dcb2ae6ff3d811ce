/*
 * Switches to a single-device connection. The ExternalId is validated, and the device's stored
 * state and read configuration are required. The stored session parameters are then forwarded to
 * the general Application.Commands.ConnectCommand together with the device's config id, config
 * params and external id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Exceptions;
using Syretec.LpWan.Configurator.Repository.Scef;
using MediatR;

namespace Syretec.LpWan.Configurator.Application.Commands.Scef
{
    public class ConnectSingleModeHandler : IRequestHandler<ConnectSingleModeCommand>
    {
        private readonly IConnectionStorage _connectionStorage;
        private readonly IMediator _mediator;

        public ConnectSingleModeHandler(IConnectionStorage connectionStorage, IMediator mediator)
        {
            _connectionStorage = connectionStorage ?? throw new ArgumentNullException(nameof(connectionStorage));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        public async Task<Unit> Handle(ConnectSingleModeCommand r, CancellationToken cancellationToken)
        {
            // Null, empty and whitespace-only ids are rejected as a validation error before
            // storage is queried.
            if (string.IsNullOrWhiteSpace(r.Model.ExternalId))
            {
                throw new ValidationException(nameof(r.Model.ExternalId), "Required");
            }

            var externalId = r.Model.ExternalId;
            var deviceState = _connectionStorage.GetDeviceState(externalId);
            if (deviceState == null)
            {
                throw new BusinessLogicException($"Device not found (ExternalId = {externalId})");
            }
            // Device state exists but Config is null until the device configuration has been read,
            // so the caller is told to read it first.
            if (deviceState.Config == null)
            {
                throw new BusinessLogicException($"Device configuration is not read (ExternalId = {externalId}). Read configuration and try again.");
            }

            var connetionParams = _connectionStorage.GetConnectionParams();

            // Fully qualified names select the general ConnectCommand and model, not the Scef ones
            // with the same names. The cancellation token is passed through to the send.
            await _mediator.Send(new Application.Commands.ConnectCommand
            {
                Model = new Syretec.LpWan.Configurator.Application.Commands.ConnectCommandModel
                {
                    Mode = Syretec.LpWan.Configurator.Domain.ConnectionMode.SingleDevice,
                    NotificationUri = connetionParams.NotificationUri,
                    ScsAsId = connetionParams.ScsAsId,
                    ConfigurationId = deviceState.Device.Configuration.ConfigId,
                    ConfigParams = deviceState.Config.Params,
                    Username = connetionParams.Username,
                    Password = connetionParams.Password,
                    ExternalId = deviceState.Device.ExternalId,
                }
            }, cancellationToken);

            return Unit.Value;
        }
    }
}
