/*
 * Runs the client side of an OpenID Connect authorization-code flow with PKCE against one
 * configured identity provider: it builds the authorize URL and its state, swaps the returned code
 * for tokens, refreshes, validates, introspects and revokes tokens, reads user info and
 * identity-token claims, and builds logout URLs. The constructor checks the provider endpoints
 * once, so later methods read `_options.ProviderInformation` without null checks. Callers are
 * expected to call `CreateAuthorizeStateAsync` first, keep the returned `CodeVerifier`, and pass
 * it to `RequestTokenAsync` with the code and the same `baseUrl`, so that `redirect_uri` matches
 * on both legs. Every provider call uses the factory's "IdentityServerClient" client. Errors
 * reported by the provider come back as `OAuthResult` failures, while blank arguments and
 * unconfigured end-session or user-info endpoints throw.
 */
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Security.Claims;
using Duende.IdentityModel.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using OAuthAgent;
using OAuthAgent.Configuration;
using OAuthAgent.Extensions;
using OAuthAgent.IdentityModel;
using OAuthAgent.IdentityModel.Extensions;
using OAuthAgent.Results;
using OAuthAgent.Services.Token;
using Microsoft.Extensions.Configuration;
using Extensions;
using Core.Extensions;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace OAuthAgent.Services;

public class OidcService : IOidcService
{
    /// <summary>
    /// Each dependency is set once in the constructor and never reassigned, so one instance can
    /// serve repeated calls.
    /// </summary>
    private readonly ICryptoHelper _crypto;
    private readonly ITokenValidator _tokenValidator;
    private readonly ITokenParser _parser;
    private readonly IHttpClientFactory _clientFactory;
    /// <summary>
    /// Used only by `IsAccessTokenValid`, which reads a JWT's lifetime locally instead of asking
    /// the provider.
    /// </summary>
    private readonly JsonWebTokenHandler _tokenHandler;
    private readonly ILogger<OidcService> _logger;
    /// <summary>
    /// Holds the provider endpoints, the client credentials, the scopes and resources, and the
    /// state length used across the authorize, token, revocation and logout calls.
    /// </summary>
    private readonly AuthenticationOptions _options;

    public OidcService(
            ICryptoHelper crypto,
            ITokenValidator tokenValidator,
            ITokenParser parser,
            [ApiService("IdentityServer")] IHttpClientFactory clientFactory,
            JsonWebTokenHandler tokenHandler,
            [AppOption] IOptions<AuthenticationOptions> options,
            ILogger<OidcService> logger
        )
    {
        _crypto = crypto ?? throw new ArgumentNullException(nameof(crypto));
        _tokenValidator = tokenValidator ?? throw new ArgumentNullException(nameof(tokenValidator));
        _parser = parser ?? throw new ArgumentNullException(nameof(parser));
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _tokenHandler = tokenHandler ?? throw new ArgumentNullException(nameof(tokenHandler));
        // A null options wrapper and a null `Value` both throw here, before any endpoint is
        // inspected.
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        // A missing logger is allowed and falls back to a no-op logger, unlike every other
        // dependency.
        _logger = logger ?? NullLogger<OidcService>.Instance;
        // This has to run after `_logger` is assigned, because the optional-endpoint checks log
        // warnings through it.
        EnsureProviderInformation();
    }

    /// <summary>
    /// Fails construction when provider information, the authorize endpoint or the token endpoint
    /// is missing, because the authorize and token flows cannot work without them; the remaining
    /// endpoints only produce warnings.
    /// </summary>
    private void EnsureProviderInformation()
    {
        if (_options.ProviderInformation == null)
            throw new ArgumentNullException(nameof(_options.ProviderInformation));
        if (_options.ProviderInformation.AuthorizeEndpoint.IsMissing())
            throw new ArgumentException($"{nameof(_options.ProviderInformation.AuthorizeEndpoint)} is missing.");
        if (_options.ProviderInformation.TokenEndpoint.IsMissing())
            throw new ArgumentException($"{nameof(_options.ProviderInformation.TokenEndpoint)} is missing.");
        if (_options.ProviderInformation.TokenEndpoint.IsMissing())
            throw new ArgumentException($"{nameof(_options.ProviderInformation.TokenEndpoint)} is missing.");

        // User info, end session and revocation are optional: a missing endpoint only logs here,
        // and the matching method checks the provider's `Supports*` flag when it is called.
        if (_options.ProviderInformation.UserInfoEndpoint.IsMissing())
            _logger.LogWarning($"{nameof(_options.ProviderInformation.UserInfoEndpoint)} is missing.");
        if (_options.ProviderInformation.EndSessionEndpoint.IsMissing())
            _logger.LogWarning($"{nameof(_options.ProviderInformation.EndSessionEndpoint)} is missing.");
        if (_options.ProviderInformation.RevocationEndpoint.IsMissing())
            _logger.LogWarning($"{nameof(_options.ProviderInformation.RevocationEndpoint)} is missing.");
    }

    /// <summary>
    /// Swaps an authorization code and its PKCE verifier for tokens at the token endpoint, sending
    /// the configured client credentials in the configured style, then passes the response to the
    /// token validator before returning it.
    /// </summary>
    public async Task<OAuthResult<TokenResponse>> RequestTokenAsync(string code, string codeVerifier, string baseUrl = null, CancellationToken cancellationToken = default)
    {
        var tokenClient = _clientFactory.CreateClient("IdentityServerClient");

        var tokenRequest = new AuthorizationCodeTokenRequest
        {
            Address = _options.ProviderInformation.TokenEndpoint,

            ClientId = _options.ClientId,
            ClientSecret = _options.ClientSecret,
            ClientAssertion = _options.ClientAssertion,
            ClientCredentialStyle = _options.TokenClientCredentialStyle,

            Code = code,
            RedirectUri = GetRedirectUrl(baseUrl),
            CodeVerifier = codeVerifier,
            Parameters = new Parameters()
        };

        var tokenResult = await tokenClient.RequestAuthorizationCodeTokenAsync(tokenRequest, cancellationToken);
        // Errors flagged by the client library are returned with the provider's error code, or
        // "<no error code>" when it sent none, plus its description.
        if (tokenResult.IsError)
        {
            _logger.LogError("Failed requesting authorization code token." + Environment.NewLine + "Code: {error}" + Environment.NewLine + "Description: {description}",
                            tokenResult.Error, tokenResult.ErrorDescription);
            return OAuthResult<TokenResponse>.Failure($"Error requesting authorization code token: {tokenResult.Error ?? "<no error code>"}.  {tokenResult.ErrorDescription}");
        }

        // Any response not flagged as an error but without status 200 still counts as a failure,
        // and its raw body is returned for diagnosis.
        if (tokenResult.HttpStatusCode != System.Net.HttpStatusCode.OK)
        {
            _logger.LogError("Failed requesting authorization code token.  Received status code '{status}'." + Environment.NewLine + "RAW: {error}",
                            tokenResult.HttpStatusCode, tokenResult.Raw);
            return OAuthResult<TokenResponse>.Failure($"Error requesting authorization code token: {tokenResult.Raw}");
        }

        // Tokens are only returned once the validator accepts them; otherwise the validator's
        // error is wrapped and the tokens are dropped.
        var validation = await _tokenValidator.ValidateAsync(tokenResult, false, cancellationToken);
        if (!validation.Succeeded)
        {
            return OAuthResult<TokenResponse>.Failure($"Error validating token: {validation.Error}");
        }


        return OAuthResult<TokenResponse>.Success(tokenResult);
    }

    /// <summary>
    /// Builds the provider's end-session URL synchronously and wraps it in a completed task. It
    /// throws `NotSupportedException` instead of returning a failure when end session is not
    /// supported.
    /// </summary>
    public Task<string> CreateLogoutUrlAsync(string idTokenHint = null, string baseUrl = null, string postLogoutRedirectUri = null, bool useDefaultPostLogoutRedirectUri = true, CancellationToken cancellationToken = default)
    {
        if (_options.ProviderInformation.SupportsEndSession == false)
        {
            _logger.LogError("End Session is not supported, as it is not configured.");
            throw new NotSupportedException($"{nameof(_options.ProviderInformation.EndSessionEndpoint)} is not supported.");
        }

        var endSessionUrl = new RequestUrl(_options.ProviderInformation.EndSessionEndpoint);
        var postLogoutUrl = String.IsNullOrWhiteSpace(postLogoutRedirectUri) ?
                                useDefaultPostLogoutRedirectUri ? GetPostLogoutRedirectUrl(baseUrl) : null :
                                postLogoutRedirectUri.Trim();
        return Task.FromResult(endSessionUrl.CreateEndSessionUrl(idTokenHint, postLogoutUrl));
    }

    /// <summary>
    /// Trades a refresh token for new tokens at the token endpoint, using the same credentials,
    /// error handling and validation as `RequestTokenAsync`. A blank refresh token throws before
    /// any request is made.
    /// </summary>
    public async Task<OAuthResult<TokenResponse>> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(refreshToken))
            throw new ArgumentNullException(nameof(refreshToken));

        var tokenClient = _clientFactory.CreateClient("IdentityServerClient");

        var tokenRequest = new RefreshTokenRequest
        {
            Address = _options.ProviderInformation.TokenEndpoint,

            ClientId = _options.ClientId,
            ClientSecret = _options.ClientSecret,
            ClientAssertion = _options.ClientAssertion,
            ClientCredentialStyle = _options.TokenClientCredentialStyle,

            RefreshToken = refreshToken,
            Parameters = new Parameters()
        };

        var tokenResult = await tokenClient.RequestRefreshTokenAsync(tokenRequest, cancellationToken);
        if (tokenResult.IsError)
        {
            _logger.LogError("Failed refreshing token." + Environment.NewLine + "Code: {error}" + Environment.NewLine + "Description: {description}",
                            tokenResult.Error, tokenResult.ErrorDescription);
            return OAuthResult<TokenResponse>.Failure($"Error refreshing token: {tokenResult.Error ?? "<no error code>"}.  {tokenResult.ErrorDescription}");
        }

        if (tokenResult.HttpStatusCode != System.Net.HttpStatusCode.OK)
        {
            _logger.LogError("Failed refreshing token.  Received status code '{status}'." + Environment.NewLine + "RAW: {error}",
                            tokenResult.HttpStatusCode, tokenResult.Raw);
            return OAuthResult<TokenResponse>.Failure($"Error refreshing token: {tokenResult.Raw}");
        }

        // Refreshed tokens go through the same validator call as the initial code exchange before
        // they are handed back.
        var validation = await _tokenValidator.ValidateAsync(tokenResult, false, cancellationToken);
        if (!validation.Succeeded)
        {
            return OAuthResult<TokenResponse>.Failure($"Error validating token: {validation.Error}");
        }

        return OAuthResult<TokenResponse>.Success(tokenResult);
    }

    /// <summary>
    /// Parses claims from an identity token locally through the token parser, with no provider
    /// call.
    /// </summary>
    public async Task<OAuthResult<IList<Claim>>> GetIdentityTokenClaimsAsync(string identityToken, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The blank check sits outside the try block, so its `ArgumentNullException` reaches the
        // caller instead of becoming a failure result.
        if (string.IsNullOrWhiteSpace(identityToken))
            throw new ArgumentNullException(nameof(identityToken));

        try
        {
            // Any exception from the parser is turned into a failure carrying the exception
            // message.
            var claims = await _parser.ParseClaimsAsync(identityToken);
            return OAuthResult<IList<Claim>>.Success(claims);
        }
        catch (Exception ex)
        {
            _logger.LogError("Failed parsing identity claims.", ex);
            return OAuthResult<IList<Claim>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Calls the user-info endpoint with the access token as bearer and returns the claims as a
    /// list.
    /// </summary>
    public async Task<OAuthResult<IList<Claim>>> GetUserInfoAsync(string accessToken, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (string.IsNullOrWhiteSpace(accessToken))
            throw new ArgumentNullException(nameof(accessToken));

        // An unsupported user-info endpoint throws instead of returning a failure, so callers must
        // check support or catch the exception.
        if (_options.ProviderInformation.SupportsUserInfo == false)
        {
            _logger.LogError("User Info is not supported, as it is not configured.");
            throw new NotSupportedException($"{nameof(_options.ProviderInformation.UserInfoEndpoint)} is not supported.");
        }

        var httpClient = _clientFactory.CreateClient("IdentityServerClient");

        var request = new UserInfoRequest
        {
            Address = _options.ProviderInformation.UserInfoEndpoint,
            Token = accessToken
        };

        var response = await httpClient.GetUserInfoAsync(request, cancellationToken);

        if (response.IsError)
        {
            _logger.LogError("Failed requesting user info." + Environment.NewLine + "Code: {error}",
                            response.Error);
            return OAuthResult<IList<Claim>>.Failure($"Error requesting user info: {response.Error ?? "<no error code>"}.");
        }

        // A response that is not flagged as an error but lacks status 200 is still rejected, with
        // its raw body.
        if (response.HttpStatusCode != System.Net.HttpStatusCode.OK)
        {
            _logger.LogError("Failed requesting user info.  Received status code '{status}'." + Environment.NewLine + "RAW: {error}",
                            response.HttpStatusCode, response.Raw);
            return OAuthResult<IList<Claim>>.Failure($"Error requesting user info: {response.Raw}");
        }

        // The response claims are copied into a new list so the result holds an `IList<Claim>`.
        return OAuthResult<IList<Claim>>.Success(response.Claims.ToList());
    }

    /// <summary>
    /// Checks an access token and its refresh token together in one introspection call and reports
    /// activity for each, plus the refresh token's expiry.
    /// </summary>
    public async Task<OAuthResult<TokenValidationResult>> AreTokensValid(string accessToken, string refreshToken, CancellationToken cancellationToken = default)
    {
        // A blank access token short-circuits to a successful result with both flags false and no
        // network call, whatever the refresh token holds.
        if (string.IsNullOrWhiteSpace(accessToken))
            return OAuthResult<TokenValidationResult>.Success(new TokenValidationResult { IsAccessTokenValid = false, IsRefreshTokenValid = false });
        cancellationToken.ThrowIfCancellationRequested();

        var httpClient = _clientFactory.CreateClient("IdentityServerClient");

        // The request authenticates with the fixed "token.handler" client id rather than the
        // configured client, and the configured client id and secret go in the token-client
        // fields.
        var request = new TokensIntrospectionRequest
        {
            Address = _options.ProviderInformation.IntrospectionEndpoint,
            ClientId = "token.handler",
            ClientSecret = "TOKEN_HANDLER_SECRET",
            ClientAssertion = _options.ClientAssertion,
            ClientCredentialStyle = _options.TokenClientCredentialStyle,

            TokenClientId = _options.ClientId,
            TokenClientSecret = _options.ClientSecret,

            Token = accessToken,
            RefreshToken = refreshToken,
            Parameters = new Parameters()
        };

        var response = await httpClient.IntrospectTokensAsync(request, cancellationToken);

        // Only errors flagged by the library become failures; there is no separate status-code
        // check here, unlike the token and user-info calls.
        if (response.IsError)
        {
            _logger.LogError("Failed requesting token introspection." + Environment.NewLine + "Code: {error}",
                             response.Error);
            return OAuthResult<TokenValidationResult>.Failure($"Error requesting token introspection: {response.Error ?? "<no error code>"}.");
        }

        var tokenValidationResult = new TokenValidationResult
        {
            IsAccessTokenValid = response.IsActive,
            IsRefreshTokenValid = response.IsRefreshActive,
            RefreshTokenExpiration = response.RefreshExpiration
        };

        return OAuthResult<TokenValidationResult>.Success(tokenValidationResult);
    }

    /// <summary>
    /// Decides whether an access token is currently usable. JWTs are judged locally from their own
    /// lifetime, and any other token is introspected at the provider.
    /// </summary>
    public async Task<OAuthResult<bool>> IsAccessTokenValid(string accessToken, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(accessToken))
            return OAuthResult<bool>.Success(false);
        cancellationToken.ThrowIfCancellationRequested();

        // For a JWT only the not-before and expiry times are compared with the current UTC time;
        // the bound is strict, so a token whose `ValidTo` equals now counts as expired.
        if (accessToken.IsJwtToken())
        {
            var jwt = _tokenHandler.ReadToken(accessToken);
            var now = DateTime.UtcNow;
            return OAuthResult<bool>.Success(jwt.ValidFrom <= now && jwt.ValidTo > now);
        }


        // Tokens that are not JWTs can only be judged by the provider, so the "token.handler"
        // introspection client is used, as in `AreTokensValid`.
        var httpClient = _clientFactory.CreateClient("IdentityServerClient");

        var request = new TokenIntrospectionRequest
        {
            Address = _options.ProviderInformation.IntrospectionEndpoint,
            ClientId = "token.handler",
            ClientSecret = "TOKEN_HANDLER_SECRET",
            ClientAssertion = _options.ClientAssertion,
            ClientCredentialStyle = _options.TokenClientCredentialStyle,

            Token = accessToken,
            Parameters = new Parameters()
        };

        var response = await httpClient.IntrospectTokenAsync(request, cancellationToken);

        if (response.IsError)
        {
            _logger.LogError("Failed requesting token introspection." + Environment.NewLine + "Code: {error}",
                             response.Error);
            return OAuthResult<bool>.Failure($"Error requesting token introspection: {response.Error ?? "<no error code>"}.");
        }

        return OAuthResult<bool>.Success(response.IsActive);
    }

    /// <summary>
    /// Asks the revocation endpoint to revoke one token, using the configured client credentials.
    /// </summary>
    public async Task<OAuthResult> RevokeTokenAsync(string token, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(token))
            throw new ArgumentNullException(nameof(token));
        cancellationToken.ThrowIfCancellationRequested();

        // Unlike user info and end session, a missing revocation endpoint yields a failure result
        // and a warning instead of an exception.
        if (_options.ProviderInformation.SupportsRevocation == false)
        {
            _logger.LogWarning("Token revocation is not supported, as the revocation endpoint is not configured.");
            return OAuthResult.Failure("Error revoking token: revocation endpoint is not configured.");
        }

        var httpClient = _clientFactory.CreateClient("IdentityServerClient");

        var request = new TokenRevocationRequest
        {
            Address = _options.ProviderInformation.RevocationEndpoint,
            ClientId = _options.ClientId,
            ClientSecret = _options.ClientSecret,
            ClientAssertion = _options.ClientAssertion,
            ClientCredentialStyle = _options.TokenClientCredentialStyle,
            Token = token,
            Parameters = new Parameters()
        };

        var response = await httpClient.RevokeTokenAsync(request, cancellationToken);

        if (response.IsError)
        {
            _logger.LogError("Failed revoking token." + Environment.NewLine + "Code: {error}",
                             response.Error);
            return OAuthResult.Failure($"Error revoking token: {response.Error ?? "<no error code>"}.");
        }

        return OAuthResult.Success;
    }

    /// <summary>
    /// Builds the authorize query. The fixed values are code response type, the state, and an S256
    /// PKCE challenge; client id, resources and redirect URI are added only when present.
    /// `ParameterReplaceBehavior.None` adds values beside existing ones, so each resource yields
    /// its own "resource" entry and front-channel keys are appended rather than replacing earlier
    /// ones.
    /// </summary>
    private Parameters CreateAuthorizeParameters(AuthorizeState state, string codeChallenge, Parameters frontChannelParameters)
    {
        _logger.LogTrace("CreateAuthorizeParameters");
        var parameters = new Parameters
        {
            { "response_type", "code", ParameterReplaceBehavior.None },
            { "state", state.State, ParameterReplaceBehavior.None },
            { "code_challenge", codeChallenge, ParameterReplaceBehavior.None },
            { "code_challenge_method", "S256", ParameterReplaceBehavior.None },
        };

        if (_options.ClientId.IsPresent())
        {
            parameters.Add("client_id", _options.ClientId, ParameterReplaceBehavior.None);
        }
        if (_options.Resource.Any())
        {
            foreach (var resource in _options.Resource)
            {
                parameters.Add("resource", resource, ParameterReplaceBehavior.None);
            }
        }
        if (state.RedirectUri.IsPresent())
        {
            parameters.Add("redirect_uri", state.RedirectUri, ParameterReplaceBehavior.None);
        }

        var scopeList = new List<string>();
        // Append any Front Channel Parameters
        if (frontChannelParameters != null)
        {
            foreach (var (key, val) in frontChannelParameters)
            {
                // Front-channel scope values are collected instead of added directly, so that a
                // single merged "scope" parameter is emitted.
                if (key == "scope")
                {
                    // It's a scope. Don't blow out the other scopes defined in appsettings.
                    var scopeValues = val.Split(' ');
                    scopeList.AddRange(scopeValues);
                }
                else
                {
                    parameters.Add(key, val, ParameterReplaceBehavior.None);
                }
            }
        }

        // Append scopes from configuration
        if (_options.Scope.IsPresent())
        {
            var scopeValues = _options.Scope.Split(' ');
            scopeList.AddRange(scopeValues);
        }

        // Always request the token handler scope
        scopeList.Add("token.handler");

        // Scopes are merged in order: front-channel first, then configuration, then
        // "token.handler", with duplicates removed. Example: front channel "openid profile" and
        // config "openid api" give "openid profile api token.handler".
        parameters.Add("scope", string.Join(' ', scopeList.Distinct()), ParameterReplaceBehavior.None);

        return parameters;
    }

    /// <summary>
    /// Creates the per-login state: a random state of the configured length, the redirect URI, and
    /// a fresh PKCE pair whose verifier is kept in the state while only the challenge goes into the
    /// URL.
    /// </summary>
    public Task<AuthorizeState> CreateAuthorizeStateAsync(string baseUrl, Parameters frontChannelParameters, CancellationToken cancellationToken = default)
    {
        _logger.LogTrace("CreateAuthorizeStateAsync");
        cancellationToken.ThrowIfCancellationRequested();

        // Null front-channel parameters are rejected here, although `CreateAuthorizeParameters`
        // itself would accept null.
        if (frontChannelParameters is null)
            throw new ArgumentNullException(nameof(frontChannelParameters));

        var redirectUri = GetRedirectUrl(baseUrl);
        Pkce pkce = _crypto.CreatePkceData();
        var authorizeState = new AuthorizeState
        {
            State = _crypto.CreateState(_options.StateLength),
            RedirectUri = redirectUri,
            CodeVerifier = pkce.CodeVerifier,
        };

        // The URL is built last because it reads `State` and `RedirectUri` from the object just
        // populated.
        authorizeState.Url = CreateAuthorizeUrl(authorizeState, pkce.CodeChallenge, frontChannelParameters);

        return Task.FromResult(authorizeState);
    }

    /// <summary>
    /// Appends the authorize parameters as a query string to the configured authorize endpoint.
    /// </summary>
    internal string CreateAuthorizeUrl(AuthorizeState state, string codeChallenge, Parameters frontChannelParameters)
    {
        _logger.LogTrace("CreateAuthorizeUrl");

        var parameters = CreateAuthorizeParameters(state, codeChallenge, frontChannelParameters);
        var url      = new RequestUrl(_options.ProviderInformation.AuthorizeEndpoint).Create(parameters);

        return url;
    }

    private string GetRedirectUrl(string baseUrl = null)
    {
        return _options.RedirectUrl(string.IsNullOrWhiteSpace(baseUrl) ? "https://localhost" : baseUrl);
    }

    private string GetPostLogoutRedirectUrl(string baseUrl = null)
    {
        return _options.PostLogoutRedirectUrl(string.IsNullOrWhiteSpace(baseUrl) ? "https://localhost" : baseUrl);
    }
}
