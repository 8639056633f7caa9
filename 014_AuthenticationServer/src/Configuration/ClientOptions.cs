using Extensions.Cryptography.Attributes;

namespace AuthenticationServer.Configuration
{
    /// <summary>
    ///     Configuration for a client
    /// </summary>
    public class ClientOptions
    {
        /// <summary>
        ///     Gets or sets the client identifier.
        /// </summary>
        /// <value>
        ///     The client identifier.
        /// </value>
        [Secured(keyName: "pass.key")]
        public string ClientId { get; set; }

        /// <summary>
        /// Single redirect value beside the RedirectUris list, secured under the same key name as
        /// ClientId.
        /// </summary>
        [Secured(keyName: "pass.key")]
        public string RedirectUri { get; set; }

        /// <summary>
        /// Single post-logout value kept apart from the PostLogoutRedirectUris list, secured under
        /// the same key name.
        /// </summary>
        [Secured(keyName: "pass.key")]
        public string PostLogoutRedirectUri { get; set; }

        /// <summary>
        ///     Defaults the specified client identifier.
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <returns></returns>
        internal ClientOptions Default(string clientId)
        {
            // Returns a new instance and leaves this one untouched; ValidateRedirects starts true
            // and both URI lists start empty, not null.
            return new ClientOptions { ClientId = clientId };
        }

        /// <summary>
        ///     Gets or sets a value indicating whether [validate redirects].
        /// </summary>
        /// <value>
        ///     <c>true</c> if validate redirects; otherwise, <c>false</c>.
        /// </value>
        public bool ValidateRedirects { get; set; } = true;

        /// <summary>
        ///     Gets or sets the redirect URIs.
        /// </summary>
        /// <value>
        ///     The redirect URIs.
        /// </value>
        [Secured(keyName: "pass.key")] public IList<string> RedirectUris { get; set; } = new List<string>();

        /// <summary>
        ///     Gets or sets the post logout redirect URIs.
        /// </summary>
        /// <value>
        ///     The post logout redirect URIs.
        /// </value>
        [Secured(keyName: "pass.key")] public IList<string> PostLogoutRedirectUris { get; set; } = new List<string>();
    }
}
