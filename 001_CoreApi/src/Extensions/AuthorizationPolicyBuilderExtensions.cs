/*
 * Lets an authorization policy accept either token scheme that AddTokenAuthentication registers,
 * JWT or introspection; a null builder returns null.
 */
using Microsoft.AspNetCore.Authorization;

namespace Core.Api.Extensions;

public static class AuthorizationPolicyBuilderExtensions
{
    public static AuthorizationPolicyBuilder AddTokenAuthenticationSchemes(this AuthorizationPolicyBuilder builder)
    {
        return builder?.AddAuthenticationSchemes("BearerIdentityServerAuthenticationJwt", "BearerIdentityServerAuthenticationIntrospect");
    }
}
