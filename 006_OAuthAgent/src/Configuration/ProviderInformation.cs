/*
 * Holds the sign-in site's endpoints and signing keys as plain settable properties. The three
 * Supports flags are computed on each read, and each is true only when its matching endpoint text
 * is not null, empty or whitespace.
 */
using System.Collections.Generic;
using Duende.IdentityModel.Jwk;

namespace OAuthAgent.Configuration
{
    /// <summary>
    /// The sign-in site's endpoints and keys, read from its discovery document at start.
    /// </summary>
    public class ProviderInformation
    {
        public string IssuerName { get; set; }

        public JsonWebKeySet KeySet { get; set; }

        public string AuthorizeEndpoint { get; set; }

        public string TokenEndpoint { get; set; }

        public string EndSessionEndpoint { get; set; }

        public string UserInfoEndpoint { get; set; }

        public string IntrospectionEndpoint { get; set; }

        public string RevocationEndpoint { get; set; }

        /// <summary>
        /// Nothing here fills this in, so it stays null until it is set.
        /// </summary>
        public IEnumerable<string> TokenEndPointAuthenticationMethods { get; set; }

        /// <summary>
        /// For example, an EndSessionEndpoint of "  " gives false here, just as null does.
        /// </summary>
        public bool SupportsEndSession => !string.IsNullOrWhiteSpace(EndSessionEndpoint);

        public bool SupportsUserInfo => !string.IsNullOrWhiteSpace(UserInfoEndpoint);

        public bool SupportsRevocation => !string.IsNullOrWhiteSpace(RevocationEndpoint);
    }
}
