/*
 * Authenticates against the configured admin password and validates tokens derived from it. Login
 * returns an administrator AuthData carrying the transformer's output for the password, and
 * otherwise an AnonymousAuthData; IsTokenValid recomputes that transform from the configured
 * password and compares it with the presented token.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Options;
using Syretec.PaD.Services;
using Syretec.PaD.Security;
using Hashing.Contracts;
using AnonymousAuth;

namespace AuthServices
{

    class AuthService : IAuthService
    {
        private readonly IOptions<AdminCredentials> options;
        private readonly IStringTransformer transformer;

        public AuthService(IOptions<AdminCredentials> o, IStringTransformer e)
        {
            options = o ?? throw new System.ArgumentNullException("jwtOpts");
            transformer = e ?? throw new System.ArgumentNullException("serv");
        }

        public AuthData Login(string request)
        {
            if (FixedTimeEquals(request, options.Value.AdminPassword))
            {
                return new AuthData(transformer.Transform(request), true, Roles.Administrator);
            }
            return new AnonymousAuthData();
        }
        public bool IsTokenValid(string request)
        {
            return FixedTimeEquals(transformer.Transform(options.Value.AdminPassword), request);
        }

        /// <summary>
        /// Two nulls count as equal and a single null as unequal; otherwise the UTF-8 bytes are
        /// compared in time that does not depend on where they first differ.
        /// </summary>
        private static bool FixedTimeEquals(string a, string b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(a), Encoding.UTF8.GetBytes(b));
        }
    }
}
