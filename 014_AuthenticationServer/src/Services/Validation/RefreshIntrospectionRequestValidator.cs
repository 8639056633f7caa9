/*
 * Checks the refresh token in the refresh_token parameter for a given client through the refresh
 * token service. A missing token or client is an error. A token the service rejects gives a
 * non-error result with IsRefreshActive false, and an accepted token gives IsRefreshActive true
 * with its value and expiry. IntrospectionRequestValidator calls this after it has authenticated
 * the client.
 */
using System;
using System.Threading.Tasks;
using AuthenticationServer.Services.Token;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Validation;
using Microsoft.Extensions.Logging;
using System.Collections.Specialized;

namespace AuthenticationServer.Services.Validation
{
    public class RefreshIntrospectionRequestValidator : IRefreshIntrospectionRequestValidator
    {
        private readonly IRefreshTokenService _tokenService;
        private readonly ILogger<RefreshIntrospectionRequestValidator> _logger;

        public RefreshIntrospectionRequestValidator(IRefreshTokenService tokenService, ILogger<RefreshIntrospectionRequestValidator> logger)
        {
            _tokenService = tokenService;
            _logger = logger;
        }

        public async Task<IntrospectionRequestValidationResult> ValidateAsync(Client client, NameValueCollection parameters, ApiResource api)
        {
            var introspectedToken = parameters.Get("refresh_token");
            if (introspectedToken == null)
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

            if (client == null)
            {
                _logger.LogError("Client is missing");
                return new IntrospectionRequestValidationResult
                {
                    IsError = true,
                    Api = api,
                    Error = "missing_client",
                    Parameters = parameters,
                };
            }

            // The service validates the token together with the client that presents it.
            var refreshTokenResult = await _tokenService.ValidateRefreshTokenAsync(introspectedToken, client);
            // As with access tokens, a rejected refresh token is reported as inactive, not as a
            // request error.
            if (refreshTokenResult.IsError)
            {
                _logger.LogError("Token is invalid.");
                return new IntrospectionRequestValidationResult
                {
                    IsError = false,
                    IsRefreshActive = false,
                    Token = introspectedToken,
                    Api = api,
                    Parameters = parameters,
                };
            }

            // Expiry is CreationTime plus Lifetime seconds: a token created at 10:00:00 with
            // Lifetime 3600 expires at 11:00:00. The expiry is null if the result holds no token
            // object.
            return new IntrospectionRequestValidationResult
            {
                IsError = false,
                IsRefreshActive = true,
                RefreshToken = introspectedToken,
                RefreshExpires = refreshTokenResult.RefreshToken?.CreationTime.AddSeconds(refreshTokenResult.RefreshToken.Lifetime),
                Api = api,
                Parameters = parameters,
            };
        }
    }
}
