/*
 * Extends the core authentication options with the client registration data the agent needs to
 * talk to the authority. The four Secured properties name the pass.key key, and the constructor
 * replaces the base authority with a localhost default.
 */
using System;
using System.Collections.Generic;
using Core.Api.Authentication;
using Duende.IdentityModel;
using Duende.IdentityModel.Client;
using Extensions.Cryptography.Attributes;

namespace OAuthAgent.Configuration
{
    public class AuthenticationOptions : Core.Api.Authentication.AuthenticationOptions
    {       
        [Secured("pass.key")]
        public string ClientId { get; set; }

        [Secured("pass.key")]
        public string ClientSecret { get; set; }

        [Secured("pass.key")]
        public string RedirectUri { get; set; }
        
        [Secured("pass.key")]
        public string PostLogoutRedirectUri { get; set; }

        /// <summary>
        /// A HashSet, so duplicate resource values are dropped.
        /// </summary>
        public ICollection<string> Resource { get; set; } = new HashSet<string>();

        /// <summary>
        /// The scope to request.
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// Random state length.
        /// </summary>
        public int StateLength { get; set; } = 16;

        public ProviderInformation ProviderInformation { get; set; }

        public ClientAssertion ClientAssertion { get; set; } = new ClientAssertion();

        /// <summary>
        /// Credentials go in the token request body by default rather than in an Authorization
        /// header.
        /// </summary>
        public ClientCredentialStyle TokenClientCredentialStyle { get; set; } = ClientCredentialStyle.PostBody;

        public AuthenticationOptions()
        {
            Authority = "https://localhost:3702";
        }
    }
}
