/*
 * Registers LdapAuthenticationHandler as an authentication scheme with the given name and display
 * name. The handler's options are built by the optional configure delegate, which may be null.
 */
using System;
using Microsoft.AspNetCore.Authentication;
using Identity.Configuration;

namespace AuthenticationServer.Middleware
{
    public static class LdapAuthenticationExtensions
    {
        public static AuthenticationBuilder AddLdapAuthentication(this AuthenticationBuilder builder,
            string authenticationScheme, string displayName, Action<LdapAuthenticationOptions>? configureOptions)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));

            return builder.AddScheme<LdapAuthenticationOptions, LdapAuthenticationHandler>(authenticationScheme, displayName, configureOptions);
        }
    }
}
