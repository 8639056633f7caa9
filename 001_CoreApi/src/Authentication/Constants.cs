/*
 * Gathers the fixed string names used by authentication: the local identity provider name, a
 * default issuer and authority, and the scheme names for bearer JWT, introspection, LDAP and SAML.
 */
namespace Core.Api.Authentication
{
    public class Constants
    {
        public const string LocalIdentityProvider = "local";

        public const string Issuer = "www.issuer.example";
        public const string DefaultAuthority = "https://localhost";

        public const string BearerAuthenticationScheme = "BearerIdentityServerAuthenticationJwt";
        public const string IntrospectionAuthenticationScheme = "BearerIdentityServerAuthenticationIntrospect";

        public const string LdapAuthenticationScheme = "Ldap";
        public const string SamlAuthenticationScheme = "Saml";
    }
}
