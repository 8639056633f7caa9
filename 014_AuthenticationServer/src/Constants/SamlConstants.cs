/*
 * One value names both the cookie and the relay-data key for SAML forced authentication.
 */
namespace AuthenticationServer.Constants
{
    public static class SamlConstants
    {
        public const string ForceAuthenticationCookieName = "vityl.saml.force-authn";
        public const string ForceAuthenticationRelayDataKey = "vityl.saml.force-authn";
    }
}
