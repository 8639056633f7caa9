/*
 * Forms an id for an external login as provider, a hyphen and key; for example "Saml" and "abc"
 * give "Saml-abc".
 */
using Microsoft.AspNetCore.Identity;

namespace AuthenticationServer.Extensions
{
    public static class IdentityUserLoginExtensions
    {
        public static string GetId(this IdentityUserLogin<string> login)
        {
            return $"{login.LoginProvider}-{login.ProviderKey}";
        }
    }
}
