/*
 * Exposes POST endpoints that trigger SCEF device and configuration operations by forwarding a
 * command to MediatR. Each answers 204 No Content once the handler finishes. Most actions take the
 * command as a JSON body. The two file-upload actions instead build the command themselves from
 * multipart form fields and wrap the uploaded IFormFile in an adapter, so handlers receive an
 * IFile rather than an ASP.NET type. No handler result reaches the caller, and an exception thrown
 * by a handler propagates out of the action instead of producing the 204.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Application.Commands;
using Syretec.LpWan.Configurator.Application.Commands.Scef;
using Syretec.LpWan.Configurator.WebApp.Adapters;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Syretec.LpWan.Configurator.WebApp.Controllers.Scef
{
    /// <summary>
    /// Each ActionName replaces the [action] token, giving kebab-case paths such as
    /// api/Commands/scef/close-session. Connect has no ActionName, so its path segment is the
    /// method name, Connect.
    /// </summary>
    [Route("api/[controller]/scef/[action]")]
    public class CommandsController : ApiBaseController
    {
        /// <summary>
        /// This is the only dependency: every action sends exactly one command through it, and
        /// nothing is held between requests.
        /// </summary>
        private readonly IMediator _mediator;

        public CommandsController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpPost]
        [ProducesResponseType(204)]
        public async Task<IActionResult> Connect([FromBody] Application.Commands.Scef.ConnectCommand command)
        {
            // Awaiting means the 204 is sent only after the handler has completed.
            await _mediator.Send(command);
            return NoContent();
        }

        /// <summary>
        /// ActionName changes only the URL segment; code still refers to the method as
        /// CloseSession.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("close-session")]
        public async Task<IActionResult> CloseSession([FromBody] Application.Commands.Scef.CloseSessionCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-read-config")]
        public async Task<IActionResult> DeviceReadConfig([FromBody] DeviceReadConfigCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("connect-single-mode")]
        public async Task<IActionResult> ConnectSingleMode([FromBody] ConnectSingleModeCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("firmware-batch-update")]
        public async Task<IActionResult> FirmwareBatchUpdate([FromForm] IEnumerable<string> externalIds, [FromForm] string password, [FromForm] IFormFile file)
        {
            // A missing upload is passed on as null rather than wrapped, so the handler decides
            // what an absent file means. The adapter only ever wraps a real IFormFile.
            await _mediator.Send(new FirmwareBatchUpdateCommand(externalIds, password, file != null ? new FormFile2IFileAdapater(file) : null));
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("configurations-import-file")]
        public async Task<IActionResult> ConfigurationsImportFile([FromForm] IFormFile file)
        {
            // This follows the same null rule as the batch firmware upload: the command receives
            // null when no file field was posted.
            await _mediator.Send(new ConfigurationsImportFileCommand(file != null ? new FormFile2IFileAdapater(file) : null));
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("configurations-read")]
        public async Task<IActionResult> ConfigurationsRead([FromBody] ConfigurationsReadCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("configuration-add-or-edit")]
        public async Task<IActionResult> ConfigurationAddOrEdit([FromBody] ConfigurationAddOrEditCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("configuration-delete")]
        public async Task<IActionResult> ConfigurationDelete([FromBody] ConfigurationDeleteCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        /// <summary>
        /// From here on, each meter action maps one kebab-case path to one command type. Read and
        /// write pairs, such as device-read-meter-time and device-write-meter-time, are separate
        /// endpoints with separate commands.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-read-meter-instant-values")]
        public async Task<IActionResult> DeviceReadMeterInstantValues([FromBody] DeviceReadMeterInstantValuesCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-read-meter-energy")]
        public async Task<IActionResult> DeviceReadMeterEneregy([FromBody] DeviceReadMeterEnergyCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-read-meter-power-profile")]
        public async Task<IActionResult> DeviceReadMeterPowerProfile([FromBody] DeviceReadMeterPowerProfileCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-read-meter-time")]
        public async Task<IActionResult> DeviceReadMeterTime([FromBody] DeviceReadMeterTimeCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        /// <summary>
        /// Write actions also return 204 with no body, so this response tells the caller nothing
        /// about the value that was written.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-write-meter-time")]
        public async Task<IActionResult> DeviceWriteMeterTime([FromBody] DeviceWriteMeterTimeCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-read-meter-load-state")]
        public async Task<IActionResult> DeviceReadMeterLoadState([FromBody] DeviceReadMeterLoadStateCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-write-meter-load-state")]
        public async Task<IActionResult> DeviceWriteMeterLoadState([FromBody] DeviceWriteMeterLoadStateCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-read-meter-power-limit")]
        public async Task<IActionResult> DeviceReadMeterPowerLimit([FromBody] DeviceReadMeterPowerLimitCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-write-meter-power-limit")]
        public async Task<IActionResult> DeviceWriteMeterPowerLimit([FromBody] DeviceWriteMeterPowerLimitCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-read-meter-tariff-schedule")]
        public async Task<IActionResult> DeviceReadMeterTariffSchedule([FromBody] DeviceReadMeterTariffScheduleCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-write-meter-tariff-schedule")]
        public async Task<IActionResult> DeviceWriteMeterTariffSchedule([FromBody] DeviceWriteMeterTariffScheduleCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }

        /// <summary>
        /// Passport reads follow the same pattern, and any data the handler fetches is not returned
        /// through this response.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(204)]
        [ActionName("device-read-meter-passport")]
        public async Task<IActionResult> DeviceReadMeterPassport([FromBody] DeviceReadMeterPassportCommand command)
        {
            await _mediator.Send(command);
            return NoContent();
        }
    }
}
