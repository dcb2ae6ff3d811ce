using System.Threading.Tasks;
using Syretec.LpWan.Configurator.Application.Queries.Scef;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Syretec.LpWan.Configurator.WebApp.Controllers.Scef
{
    /// <summary>
    /// The SCEF queries, beside the SCEF commands: routes resolve as api/Queries/scef/{action name}.
    /// </summary>
    [Route("api/[controller]/scef/[action]")]
    public class QueriesController : ApiBaseController
    {
        private readonly IMediator _mediator;

        public QueriesController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// ActionName sets the route segment, so this answers GET
        /// api/Queries/scef/connection-params. Renaming the method leaves the URL as it is;
        /// changing ActionName changes it.
        /// </summary>
        [HttpGet]
        [ActionName("connection-params")]
        public async Task<ActionResult<ConnectionParamsModel>> ConnectionParams([FromQuery] ConnectionParamsQuery query)
        {
            // The query's properties are bound from the query string. A returned model is sent as
            // a 200 body, and exceptions from the handler go to the exception filter registered in
            // Startup.
            return await _mediator.Send(query);
        }

        [HttpGet]
        [ActionName("configuration-edit")]
        public async Task<ActionResult<ConfigurationEditModel>> ConfigurationEdit([FromQuery] ConfigurationEditQuery query)
        {
            return await _mediator.Send(query);
        }

        [HttpGet]
        [ActionName("devices-state")]
        public async Task<ActionResult<DevicesStateModel>> DevicesState([FromQuery] DevicesStateQuery query)
        {
            return await _mediator.Send(query);
        }

        [HttpGet]
        [ActionName("device-state")]
        public async Task<ActionResult<DeviceStateModel>> DeviceState([FromQuery] DeviceStateQuery query)
        {
            return await _mediator.Send(query);
        }

        [HttpGet]
        [ActionName("device-meters-data")]
        public async Task<ActionResult<DeviceMetersDataModel>> DeviceMetersData([FromQuery] DeviceMetersDataQuery query)
        {
            return await _mediator.Send(query);
        }

        [HttpGet]
        [ActionName("meter-energy")]
        public async Task<ActionResult<MeterEnergyModel>> MeterEnergy([FromQuery] MeterEnergyQuery query)
        {
            return await _mediator.Send(query);
        }

        [HttpGet]
        [ActionName("meter-instant-values")]
        public async Task<ActionResult<MeterInstantValuesModel>> MeterInstantValues([FromQuery] MeterInstantValuesQuery query)
        {
            return await _mediator.Send(query);
        }

        [HttpGet]
        [ActionName("meter-load-control")]
        public async Task<ActionResult<MeterLoadControlModel>> MeterLoadControl([FromQuery] MeterLoadControlQuery query)
        {
            return await _mediator.Send(query);
        }

        [HttpGet]
        [ActionName("meter-passport")]
        public async Task<ActionResult<MeterPassportModel>> MeterPassport([FromQuery] MeterPassportQuery query)
        {
            return await _mediator.Send(query);
        }

        [HttpGet]
        [ActionName("meter-power-profile")]
        public async Task<ActionResult<MeterPowerProfileModel>> MeterPowerProfile([FromQuery] MeterPowerProfileQuery query)
        {
            return await _mediator.Send(query);
        }

        [HttpGet]
        [ActionName("meter-tariff-schedule")]
        public async Task<ActionResult<MeterTariffScheduleModel>> MeterTariffSchedule([FromQuery] MeterTariffScheduleQuery query)
        {
            return await _mediator.Send(query);
        }

        [HttpGet]
        [ActionName("meter-time")]
        public async Task<ActionResult<MeterTimeModel>> MeterTime([FromQuery] MeterTimeQuery query)
        {
            return await _mediator.Send(query);
        }

        [HttpGet]
        [ActionName("meter-events")]
        public async Task<ActionResult<MeterEventsModel>> MeterEvents([FromQuery] MeterEventsQuery query)
        {
            return await _mediator.Send(query);
        }

        /// <summary>
        /// Answers with the file itself: Content is the body, ContentType the media type, and
        /// FileName the download name in Content-Disposition.
        /// </summary>
        [HttpGet]
        [ActionName("configurations-file")]
        public async Task<IActionResult> ConfigurationsFile([FromQuery] ConfigurationsFileQuery query)
        {
            var result = await _mediator.Send(query);
            return File(result.Content, result.ContentType, result.FileName);
        }

        /// <summary>
        /// Same file response as configurations-file, here for the import template.
        /// </summary>
        [HttpGet]
        [ActionName("configurations-import-template-file")]
        public async Task<IActionResult> ConfigurationsImportTemplateFile([FromQuery] ConfigurationsImportTemplateFileQuery query)
        {
            var result = await _mediator.Send(query);
            return File(result.Content, result.ContentType, result.FileName);
        }
    }
}
