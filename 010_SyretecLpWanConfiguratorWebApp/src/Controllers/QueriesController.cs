/*
 * Exposes read-only query endpoints. Each one binds a query object from the query string, hands it
 * to MediatR and returns whatever the matching handler produces. Every action follows the same two
 * steps, so the controller keeps no logic or state beyond the injected mediator. Behaviour,
 * validation and data access live in the handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Application.Queries;
using Syretec.LpWan.Configurator.Domain;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Syretec.LpWan.Configurator.WebApp.Controllers
{
    /// <summary>
    /// The [action] token takes the method name, so each endpoint is reached as
    /// api/Queries/&lt;MethodName&gt;, for example api/Queries/StatusQuery. No action carries an
    /// HTTP method attribute, so the route itself does not restrict the verb.
    /// </summary>
    [Route("api/[controller]/[action]")]
    public class QueriesController : ApiBaseController
    {
        private readonly IMediator _mediator;

        public QueriesController(IMediator mediator)
        {
            // Failing here makes a missing mediator registration surface when the controller is
            // created rather than partway through a request.
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        }

        public async Task<ActionResult<List<ValueText>>> ValueTextQuery([FromQuery] ValueTextQuery query)
        {
            var result = await _mediator.Send(query);

            // The handler's model converts implicitly to ActionResult, and the framework
            // serializes it as the response body.
            return result;
        }

        public async Task<ActionResult<List<JournalTypeModel>>> JournalTypesQuery([FromQuery] JournalTypesQuery query)
        {
            var result = await _mediator.Send(query);

            return result;
        }

        public async Task<ActionResult<DevicesStatusModel>> StatusQuery([FromQuery] StatusQuery query)
        {
            var result = await _mediator.Send(query);

            return result;
        }

        public async Task<ActionResult<ModemStatusModel>> ModemStatusQuery([FromQuery] ModemStatusQuery query)
        {
            var result = await _mediator.Send(query);

            return result;
        }

        public async Task<ActionResult<StatusModel>> MeterStatusQuery([FromQuery] MeterStatusQuery query)
        {
            var result = await _mediator.Send(query);

            return result;
        }

        public async Task<ActionResult<ModemCommandQueryModel>> ModemCommandQuery([FromQuery] ModemCommandQuery query)
        {
            var result = await _mediator.Send(query);

            return result;
        }

        public async Task<ActionResult<ConfigurationModel>> ConfigurationQuery([FromQuery] ConfigurationQuery query)
        {
            var result = await _mediator.Send(query);

            return result;
        }
        public async Task<ActionResult<IsConnectedModel>> IsConnectedQuery([FromQuery] IsConnectedQuery query)
        {
            var result = await _mediator.Send(query);

            return result;
        }

        public async Task<ActionResult<ConfigurationTemplate>> ConfigurationTemplateQuery([FromQuery] ConfigurationTemplateQuery query)
        {
            var result = await _mediator.Send(query);

            return result;
        }

        public async Task<ActionResult<FirmwareUpdateModel>> FirmwareUpdateQuery([FromQuery] FirmwareUpdateQuery query)
        {
            var result = await _mediator.Send(query);

            return result;
        }
    }
}
