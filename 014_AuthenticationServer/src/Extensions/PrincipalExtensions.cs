/*
 * Reads the identity provider of a principal through the IdentityServer extension. It returns null
 * for a null principal, or when that call throws InvalidOperationException.
 */
using Duende.IdentityServer.Extensions;
using System;
using System.Security.Principal;

namespace AuthenticationServer.Extensions
{
    public static class PrincipalExtensions
    {
        public static string GetProvider(this IPrincipal principal)
        {
            try
            {
                return principal?.GetIdentityProvider();
            }
            catch (System.InvalidOperationException)
            {
                return null;
            }
        }
    }
}
