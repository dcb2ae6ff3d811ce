/*
 * Exposes a GET endpoint at api/Versions/Check that hands the work to the injected version-check
 * service and returns its result as the response.
 */
using System;
using System.Threading.Tasks;
using Syretec.PaD.WebApp.Services;
using Microsoft.AspNetCore.Mvc;

namespace Syretec.PaD.WebApp.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class VersionsController : ControllerBase
    {
        private readonly IVersionCheckService versionCheckService;

        public VersionsController(IVersionCheckService versionCheckService)
        {
            // Construction fails when no service is supplied, so Check never runs against a null
            // service.
            this.versionCheckService = versionCheckService ?? throw new ArgumentNullException("versionCheckService");
        }
        [HttpGet("Check")]
        public async Task<ActionResult<VersionCheckDto>> Check()
        {
            return await this.versionCheckService.Check();
        }
    }
}
