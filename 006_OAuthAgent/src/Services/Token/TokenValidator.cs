/*
 * Validates a token response before it is used. It requires an access token, and an identity token
 * too when the caller asks for one. Checking the identity token is left to subclasses through
 * ValidateIdentityTokenAsync, after which the at_hash claim is compared against the access token.
 * The subclass result is returned on success. When no identity token is present, the method
 * succeeds with a null Value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Duende.IdentityModel;
using Duende.IdentityModel.Client;
using OAuthAgent.Configuration;
using OAuthAgent.IdentityModel;
using OAuthAgent.IdentityModel.Extensions;
using OAuthAgent.Results;

namespace OAuthAgent.Services.Token
{
    public abstract class TokenValidator : ITokenValidator
    {
        private readonly ICryptoHelper _cryptoHelper;
        private readonly OAuthAgentOptions _options;

        protected TokenValidator(ICryptoHelper cryptoHelper, IOptionsSnapshot<OAuthAgentOptions> options)
        {
            _cryptoHelper = cryptoHelper ?? throw new ArgumentNullException(nameof(cryptoHelper));
            // The options snapshot is read once, so the settings stay fixed for this instance's
            // lifetime.
            _options = options.Value ?? throw new ArgumentNullException(nameof(options));
        }

        public async Task<OAuthResult<TokenResult>> ValidateAsync(TokenResponse response, bool requireIdentityToken, CancellationToken cancellationToken = default)
        {
            if (response.AccessToken.IsMissing())
            {
                return OAuthResult<TokenResult>.Failure("Access token is missing on token response.");
            }

            if (requireIdentityToken && response.IdentityToken.IsMissing())
            {
                return OAuthResult<TokenResult>.Failure("Identity token is missing on token response.");
            }

            // A present identity token is always validated, even when it was not required.
            if (response.IdentityToken.IsPresent())
            {
                var result = await ValidateIdentityTokenAsync(response.IdentityToken, cancellationToken);
                if (!result.Succeeded)
                {
                    return OAuthResult<TokenResult>.Failure(result.Error ?? $"Failed validating Identity token.");
                }

                // Unsigned tokens (alg "none", in any case) skip the at_hash check, because
                // at_hash is tied to the signing algorithm's hash.
                if (!string.Equals(result.Value.SignatureAlgorithm, "none", StringComparison.OrdinalIgnoreCase))
                {
                    var atHash = result.Value.User.FindFirst(JwtClaimTypes.AccessTokenHash);
                    if (atHash == null)
                    {
                        // A missing at_hash is accepted unless Validation.RequireAccessTokenHash
                        // is set.
                        if (_options.Validation.RequireAccessTokenHash)
                        {
                            return OAuthResult<TokenResult>.Failure("at_hash is missing.");
                        }
                    }
                    else
                    {
                        // The access token, the claim value and the identity token's algorithm are
                        // all passed to the crypto helper for comparison.
                        if (!_cryptoHelper.ValidateHash(response.AccessToken, atHash.Value, result.Value.SignatureAlgorithm!))
                        {
                            return OAuthResult<TokenResult>.Failure("Invalid access token hash.");
                        }
                    }
                }

                // The subclass result is returned unchanged, so callers receive its principal and
                // algorithm.
                return result;
            }

            // Callers must expect a null Value whenever the response had no identity token.
            return OAuthResult<TokenResult>.Success(null!);
        }

        /// <summary>
        /// Subclasses decide how the identity token is checked. For any algorithm other than
        /// "none", the returned TokenResult must set User, because its at_hash claim is read above.
        /// </summary>
        protected abstract Task<OAuthResult<TokenResult>> ValidateIdentityTokenAsync(string token, CancellationToken cancellationToken = default);
    }
}
