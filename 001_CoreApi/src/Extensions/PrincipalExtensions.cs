/*
 * Reads user details from a principal's claims: name, subject id, email, given and family names,
 * any named claim, and roles. GetUserName and GetRoles search every identity of a ClaimsPrincipal,
 * while the other getters read only the primary Identity. A null principal is tolerated: the
 * getters return null, the name falls back to "Anonymous" and the roles to an empty array.
 */
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;

namespace Core.Api.Extensions
{
    public static class PrincipalExtensions
    {
        /// <summary>
        /// Matches each identity against its own NameClaimType, so identities with different name
        /// claim types are all searched; the first non-null value found wins.
        /// </summary>
        public static string GetUserName(this IPrincipal principal)
        {
            if (principal is ClaimsPrincipal claimsPrincipal)
            {
                Claim nameClaim = claimsPrincipal.Identities.SelectMany(x => x.Claims.Where(c => c.Type == x.NameClaimType)).FirstOrDefault();
                if (nameClaim?.Value != null)
                    return nameClaim.Value;
            }

            // Covers principals that are not ClaimsPrincipal but still carry a ClaimsIdentity.
            if (principal?.Identity is ClaimsIdentity identity)
            {
                Claim nameClaim = identity.Claims.FirstOrDefault(x => x.Type == identity.NameClaimType);
                if (nameClaim?.Value != null)
                    return nameClaim.Value;
            }

            return "Anonymous";
        }

        public static string GetUserId(this IPrincipal principal)
        {
            // Reads the claim of the literal type "sub", from the primary identity only.
            Claim userIdClaim = (principal?.Identity as ClaimsIdentity)?.FindFirst("sub");
            return userIdClaim?.Value;
        }

        /// <summary>
        /// True only when the subject id equals this fixed value; a principal without a sub claim
        /// never matches.
        /// </summary>
        public static bool IsSpecialAdministrator(this IPrincipal principal)
        {
            return GetUserId(principal) == "b736f994-1f78-456a-9ac2-4ffe2b889f22";
        }

        public static string GetEmail(this IPrincipal principal)
        {
            Claim emailClaim = (principal?.Identity as ClaimsIdentity)?.FindFirst("email");
            return emailClaim?.Value;
        }

        public static string GetFirstName(this IPrincipal principal)
        {
            Claim claim = (principal?.Identity as ClaimsIdentity)?.FindFirst("given_name");
            return claim?.Value;
        }

        public static string GetLastName(this IPrincipal principal)
        {
            Claim claim = (principal?.Identity as ClaimsIdentity)?.FindFirst("family_name");
            return claim?.Value;
        }

#nullable enable
        public static string? GetClaim(this IPrincipal principal, string userNameClaim)
        {
            Claim? claim = (principal?.Identity as ClaimsIdentity)?.FindFirst(userNameClaim);
            return claim?.Value;
        }
#nullable disable

        /// <summary>
        /// Uses each identity's own RoleClaimType and keeps duplicates across identities.
        /// </summary>
        public static string[] GetRoles(this IPrincipal principal)
        {
            if (principal is ClaimsPrincipal claimsPrincipal)
            {
                return claimsPrincipal.Identities.SelectMany(x => x.Claims.Where(c => c.Type == x.RoleClaimType).Select(c => c.Value)).ToArray();
            }

            if (principal?.Identity is ClaimsIdentity identity)
            {
                return identity.Claims.Where(x => x.Type == identity.RoleClaimType).Select(x => x.Value).ToArray();
            }

            return new string[0];
        }
    }
}
