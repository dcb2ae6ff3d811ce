/*
 * Tells whether a sequence of claims holds a claim of one fixed type whose value reads as true.
 */
using Microsoft.AspNetCore.Http;

using System.Linq;

namespace ClaimsExtensions
{
    static class ClaimExtensions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool HasEnabledClaim(this System.Collections.Generic.IEnumerable<System.Security.Claims.Claim> c)
        {
            var claim = c.FirstOrDefault((System.Security.Claims.Claim item) => item.Type == Resources.ResourceDecoder.ReadStringAt(26792));
            // A missing claim gives false; a value other than true or false, in any letter case,
            // makes Convert.ToBoolean throw FormatException.
            return claim != null && System.Convert.ToBoolean(claim.Value);
        }
    }
}
