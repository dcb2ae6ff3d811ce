/*
 * Exposes a POST login endpoint under api/auth. It passes the submitted password to the injected
 * auth service and answers 401 when the service reports failure.
 */
using System;
using Syretec.PaD.Services;
using Syretec.PaD.WebApp.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace Syretec.PaD.WebApp.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class AuthController : ControllerBase
    {
        private readonly IAuthService authService;

        public AuthController(IAuthService authService)
        {
            this.authService = authService ?? throw new ArgumentNullException(nameof(authService));
        }

        [HttpPost("login")]
        public ActionResult<AuthData> Login([FromBody] AuthLoginViewModel model)
        {
            var r = this.authService.Login(model.Password);
            // r.Result is the success flag. On success the whole AuthData is returned as the
            // response body.
            if (!r.Result)
            {
                return this.Unauthorized();
            }
            return r;
        }
    }
}
