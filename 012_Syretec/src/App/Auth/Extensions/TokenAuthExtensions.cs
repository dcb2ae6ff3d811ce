/*
 * Registers the token authentication handler under the scheme name "ApiKey". Callers configure its
 * options through the supplied delegate.
 */
using Microsoft.AspNetCore.Authentication;
using System;
using App.Auth.Handlers;
using App.Auth.Options;

namespace App.Auth.Extensions
{
    internal static class TokenAuthExtensions
    {
        public static AuthenticationBuilder AddTokenAuth(this AuthenticationBuilder builder,
           Action<TokenAuthSchemeOptions> options)
        {
            return builder.AddScheme<TokenAuthSchemeOptions, TokenAuthHandler>("ApiKey", null, options);
        }
    }
}
