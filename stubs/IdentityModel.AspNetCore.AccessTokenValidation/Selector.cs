// Stand-in for the IdentityModel.AspNetCore.AccessTokenValidation package (not served): only the
// member that 001 calls.
using Microsoft.AspNetCore.Http;

namespace IdentityModel.AspNetCore.AccessTokenValidation;

public static class Selector
{
    /// <summary>
    /// A forward selector for a JWT scheme: requests whose bearer token has no dot (a reference
    /// token) go to <paramref name="introspectionScheme"/>; the others stay where they are.
    /// </summary>
    public static Func<HttpContext, string> ForwardReferenceToken(string introspectionScheme = "introspection") =>
        context =>
        {
            var header = context.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;

            var token = header["Bearer ".Length..].Trim();
            return token.Length > 0 && !token.Contains('.') ? introspectionScheme : null;
        };
}
