/*
 * Authenticates each request by reading the X-Api-Key header and asking the injected auth service
 * whether its value is valid. A missing header or a rejected token gives NoResult, which leaves
 * the request unauthenticated by this scheme rather than failing it. A valid token produces a
 * ticket for a fixed identity under the ApiKey scheme.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using System.Text.Encodings.Web;
using Syretec.PaD.Services;
using App.Auth.Options;
using System.Security.Principal;
using System.Security.Claims;

namespace App.Auth.Handlers
{
    internal class TokenAuthHandler : AuthenticationHandler<TokenAuthSchemeOptions>
    {
        private readonly string apiKeyHeaderKey = "X-Api-Key";
        private readonly IAuthService authService;

        public TokenAuthHandler(IOptionsMonitor<TokenAuthSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, Microsoft.AspNetCore.Authentication.ISystemClock clock, IAuthService authService)
            : base(options, logger, encoder, clock)
        {
            this.authService = authService ?? throw new ArgumentNullException("authService");
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            if (!Context.Request.Headers.TryGetValue(apiKeyHeaderKey, out var extractedApiKey))
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }

            // Only the first header value is checked; any repeated values are ignored.
            if (!authService.IsTokenValid(extractedApiKey[0]))
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }

            GenericIdentity identity = new GenericIdentity("API_USER");
            // Every accepted token maps to the same identity, carrying a role claim whose value is
            // "True".
            identity.AddClaim(new Claim(ClaimTypes.Role, true.ToString()));
            return
            Task.FromResult(AuthenticateResult.Success(
        new AuthenticationTicket(
            new ClaimsPrincipal(identity),
            "ApiKey")));
        }
    }
}
