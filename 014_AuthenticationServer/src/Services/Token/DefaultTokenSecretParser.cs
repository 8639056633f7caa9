/*
 * Reads a client ID and secret from the token_client_id and token_client_secret form fields. Each
 * value is checked against IdentityServer's input length limits, and the result is a shared-secret
 * ParsedSecret, a no-secret ParsedSecret, or null. A null collection, a blank ID or an over-long
 * value all give null.
 */
using System.Threading.Tasks;
using Duende.IdentityServer;
using Duende.IdentityServer.Configuration;
using Duende.IdentityServer.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace AuthenticationServer.Services.Token
{
    /// <summary>
    /// Service to pull the token endpoint secret from the common locations in the request.
    /// </summary>
    public class DefaultTokenSecretParser : ITokenSecretParser
    {
        private readonly ILogger<DefaultTokenSecretParser> _logger;
        private readonly IdentityServerOptions _options;

        /// <summary>
        /// Constructor for DefaultTokenSecretParser
        /// </summary>
        /// <param name="options"></param>
        /// <param name="logger"></param>
        public DefaultTokenSecretParser(IdentityServerOptions options, ILogger<DefaultTokenSecretParser> logger)
        {
            // A null logger falls back to a no-op logger. The options are stored without a null
            // check, so Parse needs them to be non-null.
            _logger = logger ?? NullLogger<DefaultTokenSecretParser>.Instance;
            _options = options;
        }

        /// <summary>
        /// Get the token endpoint secret from the post body.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public Task<ParsedSecret> ParseAsync(System.Collections.Specialized.NameValueCollection parameters)
        {
            if (parameters != null)
            {
                var id = parameters.Get("token_client_id");
                var secret = parameters.Get("token_client_secret");
                // The form fields are read with NameValueCollection.Get, which returns null for a
                // missing key, so a missing field and a blank field are handled the same way.
                return Task.FromResult(Parse(id, secret));
            }

            _logger.LogDebug("No secret in post body found");
            return Task.FromResult<ParsedSecret>(null);
        }

        private ParsedSecret Parse(string id, string secret)
        {
            if (!string.IsNullOrWhiteSpace(id))
            {
                // The ID limit is checked before the secret is looked at, so an over-long ID
                // rejects the request even when a valid secret is present.
                if (id.Length > _options.InputLengthRestrictions.ClientId)
                {
                    _logger.LogError("Client ID exceeds maximum length.");
                    return null;
                }

                if (!string.IsNullOrWhiteSpace(secret))
                {
                    if (secret.Length > _options.InputLengthRestrictions.ClientSecret)
                    {
                        _logger.LogError("Client secret exceeds maximum length.");
                        return null;
                    }

                    // For example, ID "app" with secret "s3" returns a SharedSecret carrying both
                    // values.
                    return new ParsedSecret
                    {
                        Id = id,
                        Credential = secret,
                        Type = IdentityServerConstants.ParsedSecretTypes.SharedSecret
                    };
                }

                _logger.LogDebug("client id without secret found");
                return new ParsedSecret
                {
                    Id = id,
                    Type = IdentityServerConstants.ParsedSecretTypes.NoSecret
                };
            }

            // A null, empty or whitespace-only ID gives null, whatever the secret.
            return null;
        }
    }
}
