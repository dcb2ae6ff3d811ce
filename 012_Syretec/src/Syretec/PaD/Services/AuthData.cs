/*
 * Holds a login's token, success flag and roles, set once by the constructor.
 */
using Syretec.PaD.Domain;

namespace Syretec.PaD.Services
{
    public class AuthData
    {
        readonly string token;
        readonly bool result;
        readonly string[] roles;

        public AuthData(string token, bool result, params string[] roles)
        {
            this.token = token;
            this.result = result;
            // Stored and exposed as passed, not copied; with no role arguments it is an empty
            // array.
            this.roles = roles;
        }

        public string Token => token;

        public bool Result => result;

        public string[] Roles => roles;
    }
}
