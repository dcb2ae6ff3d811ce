/*
 * Contract that exchanges a password for AuthData and checks a token string.
 */
using System.Security.Claims;

namespace Syretec.PaD.Services
{
    public interface IAuthService
    {
        AuthData Login(string password);
        bool IsTokenValid(string token);
    }
}
