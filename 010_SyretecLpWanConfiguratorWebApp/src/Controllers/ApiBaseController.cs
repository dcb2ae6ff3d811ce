/*
 * Base for API controllers: routes under api/{controller} and declares JSON output.
 */
using Microsoft.AspNetCore.Mvc;

namespace Syretec.LpWan.Configurator.WebApp.Controllers
{
    [Route("api/[controller]")]
    [Produces("application/json")]
    public abstract class ApiBaseController : ControllerBase
    {
    }
}
