/*
 * Validates token introspection requests that carry an access token and, optionally, a refresh
 * token. The access token in the token parameter is checked first: a missing one is an error,
 * while an invalid one yields a non-error result marked inactive. When a refresh_token parameter
 * is present, the calling client is parsed from the parameters and authenticated through the
 * client secret validator. The refresh validator then checks the refresh token for that client,
 * and its state is merged into the access token result. Errors after the first step keep the
 * access token's IsActive and Token.
 */
using System;
using System.Threading.Tasks;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Validation;
using AuthenticationServer.Services.Token;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Collections.Specialized;

namespace AuthenticationServer.Services.Validation
{
    /// <summary>
    /// Validator for Introspection requests
    /// Used for validation of introspection parameters.
    /// </summary>
    public class IntrospectionRequestValidator : IIntrospectionRequestValidator
    {
        private readonly ILogger _logger;
        private readonly ITokenValidator _tokenValidator;
        private readonly IRefreshIntrospectionRequestValidator _refreshTokenValidator;
        private readonly ITokenSecretParser _tokenParser;
        private readonly IClientSecretValidator _secretValidator;

        public IntrospectionRequestValidator(ITokenValidator tokenValidator, IRefreshIntrospectionRequestValidator refreshTokenService, ITokenSecretParser tokenParser, IClientSecretValidator secretValidator, ILogger<IntrospectionRequestValidator> logger)
        {
            _tokenValidator = tokenValidator ?? throw new ArgumentNullException(nameof(tokenValidator));
            _refreshTokenValidator = refreshTokenService ?? throw new ArgumentNullException(nameof(refreshTokenService));
            _tokenParser = tokenParser ?? throw new ArgumentNullException(nameof(tokenParser));
            _secretValidator = secretValidator ?? throw new ArgumentNullException(nameof(secretValidator));
            _logger = logger ?? NullLogger<IntrospectionRequestValidator>.Instance;
        }

        /// <summary>
        /// Validates the introspection request.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public async Task<Duende.IdentityServer.Validation.IntrospectionRequestValidationResult> ValidateAsync(IntrospectionRequestValidationContext context)
        {
            _logger.LogDebug("Introspection request validation started.");

            var parameters = context.Parameters;
            var api = context.Api;
            // Only a missing token parameter makes this an error. An inactive access token still
            // goes on to the refresh token checks.
            var accessTokenResult = await ProcessAccessTokenAsync(parameters, api);

            if (accessTokenResult.IsError)
            {
                return accessTokenResult;
            }
            // Without a refresh_token parameter, the answer covers the access token alone.
            if (parameters.Get("refresh_token") == null)
            {
                return accessTokenResult;
            }

            // The client is needed here because the refresh token is validated against the client
            // that presents it.
            var secret = await _tokenParser.ParseAsync(parameters);
            if (secret == null)
            {
                _logger.LogError("Token client is missing");
                return new IntrospectionRequestValidationResult
                {
                    IsError = true,
                    IsActive = accessTokenResult.IsActive,
                    Token = accessTokenResult.Token,
                    Api = api,
                    Error = "missing_token_client",
                    Parameters = parameters,
                };
            }
            var clientResult = await _secretValidator.ValidateAsync(secret);
            if (clientResult.IsError)
            {
                _logger.LogError("Token client is invalid");
                return new IntrospectionRequestValidationResult
                {
                    IsError = true,
                    IsActive = accessTokenResult.IsActive,
                    Token = accessTokenResult.Token,
                    Api = api,
                    Error = "invalid_token_client",
                    Parameters = parameters,
                };
            }

            // On a refresh error, the access token state is copied onto the refresh result, so the
            // caller still learns whether the access token is active.
            var introspectionResult = await _refreshTokenValidator.ValidateAsync(clientResult.Client, parameters, api);
            if (introspectionResult.IsError)
            {
                introspectionResult.IsActive = accessTokenResult.IsActive;
                introspectionResult.Token = accessTokenResult.Token;
                return introspectionResult;
            }

            // Only the three refresh fields are merged; Client and Claims remain those of the
            // access token.
            accessTokenResult.IsRefreshActive = introspectionResult.IsRefreshActive;
            accessTokenResult.RefreshToken = introspectionResult.RefreshToken;
            accessTokenResult.RefreshExpires = introspectionResult.RefreshExpires;

            return accessTokenResult;
        }

        private async Task<IntrospectionRequestValidationResult> ProcessAccessTokenAsync(NameValueCollection parameters, ApiResource api)
        {
            var token = parameters.Get("token");
            if (token == null)
            {
                _logger.LogError("Token is missing");
                return new IntrospectionRequestValidationResult
                {
                    IsError = true,
                    Api = api,
                    Error = "missing_token",
                    Parameters = parameters,
                };
            }

            // An invalid access token is reported as inactive rather than as an error, and the
            // result carries no client or claims.
            var accessTokenResult = await _tokenValidator.ValidateAccessTokenAsync(token);
            if (accessTokenResult.IsError)
            {
                _logger.LogDebug("Token is invalid.");
                return new IntrospectionRequestValidationResult
                {
                    IsError = false,
                    IsActive = false,
                    Token = token,
                    Api = api,
                    Parameters = parameters,
                };
            }

            _logger.LogDebug("Introspection request validation successful.");

            return new IntrospectionRequestValidationResult
            {
                IsError = false,
                IsActive = true,
                Token = token,
                Client = accessTokenResult.Client,
                Claims = accessTokenResult.Claims,
                Api = api,
                Parameters = parameters,
            };
        }
    }

    /// <summary>
    /// Extends the library result with refresh token state. ValidateAsync is declared with the base
    /// type but returns instances of this type.
    /// </summary>
    public class IntrospectionRequestValidationResult : Duende.IdentityServer.Validation.IntrospectionRequestValidationResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether the refresh token is active.
        /// </summary>
        public bool IsRefreshActive { get; set; }
        /// <summary>
        /// Set only when the refresh token validated.
        /// </summary>
        public string RefreshToken { get; set; }
        /// <summary>
        /// Creation time plus the token's lifetime in seconds. It is null when the refresh token is
        /// not valid.
        /// </summary>
        public DateTime? RefreshExpires { get; set; }
    }
}
