/*
 * Adds no settings beyond the base scheme options and only serves to type the ApiKey handler.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using System.Text.Encodings.Web;
using Syretec.PaD.Services;

namespace App.Auth.Options
{
    internal class TokenAuthSchemeOptions : AuthenticationSchemeOptions { }
}
