// Stand-in for Duende.IdentityServer (not served): reading the signed-in user's claims.
using System.Security.Claims;
using System.Security.Principal;

namespace Duende.IdentityServer.Extensions;

/// <summary>
/// Reads the sub, name and idp claims of a principal; a missing sub or idp throws.
/// </summary>
public static class PrincipalExtensions
{
    public static string GetSubjectId(this IPrincipal principal) => principal.Identity.GetSubjectId();

    public static string GetSubjectId(this IIdentity identity) =>
        (identity as ClaimsIdentity)?.FindFirst("sub")?.Value ?? throw new InvalidOperationException("sub claim is missing");

    public static string GetDisplayName(this ClaimsPrincipal principal) =>
        principal.FindFirst("name")?.Value ?? principal.FindFirst("sub")?.Value ?? string.Empty;

    public static string GetIdentityProvider(this IPrincipal principal) =>
        (principal.Identity as ClaimsIdentity)?.FindFirst("idp")?.Value ?? throw new InvalidOperationException("idp claim is missing");

    public static bool IsAuthenticated(this IPrincipal principal) => principal?.Identity?.IsAuthenticated == true;
}
