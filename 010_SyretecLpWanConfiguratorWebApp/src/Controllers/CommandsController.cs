/*
 * Exposes device and template commands as POST endpoints. Each endpoint hands its request to
 * MediatR and answers 204 No Content once the handler finishes. Most actions bind the command
 * straight from the JSON body and await the single handler registered for it. The firmware file
 * action instead builds its command from form fields, wrapping the upload in an adapter first.
 */
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Application.Commands;
using Syretec.LpWan.Configurator.WebApp.Adapters;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Syretec.LpWan.Configurator.WebApp.Controllers
{
    /// <summary>
    /// Adds the action name to the route, so each command posts to its own path named after its
    /// method.
    /// </summary>
    [Route("api/[controller]/[action]")]
    public class CommandsController : ApiBaseController
    {
        private readonly IMediator _mediator;

        public CommandsController(IMediator mediator) {
            _mediator = mediator;
        }

        [HttpPost]
        [ProducesResponseType(204)]
        public async Task<IActionResult> ConnectCommand([FromBody] ConnectCommand command) {
            // Handler exceptions propagate out of this await, so no 204 is sent for a failed
            // command.
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        public async Task<IActionResult> ConfigurationApplyCommand([FromBody] ConfigurationApplyCommand command) {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        public async Task<IActionResult> CloseSessionCommand([FromBody] CloseSessionCommand command) {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        public async Task<IActionResult> FactoryResetCommand([FromBody] FactoryResetCommand command) {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        public async Task<IActionResult> ChangePasswordCommand([FromBody] ChangePasswordCommand command) {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        public async Task<IActionResult> FirmwareUpdateCommand([FromBody] FirmwareUpdateCommand command) {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        public async Task<IActionResult> ConfigurationTemplateDeleteCommand([FromBody] ConfigurationTemplateDeleteCommand command) {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        public async Task<IActionResult> FirmwareFileUpdateCommand([FromForm]string password, [FromForm]IFormFile file) {
            // A missing file becomes a null file in the command instead of an early error, and the
            // handler is left to check it.
            var command = new FirmwareFileUpdateCommand(
                password,
                file != null ? new FormFile2IFileAdapater(file) : null
            );
            await _mediator.Send(command);
            return NoContent();
        }
    }
}
