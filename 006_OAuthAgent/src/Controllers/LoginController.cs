/*
 * Runs the browser-side OAuth login flow, keeping tokens in cookies and not in the page.
 * StartLogin asks the OIDC service for an authorize state and stores its code verifier and state
 * in a login cookie. EndLogin reads that cookie back, exchanges the code from the returned page
 * URL for tokens, saves access, refresh and identity token cookies plus an antiforgery token, and
 * deletes the login cookie. Status reports whether those cookies still hold valid tokens and
 * whether a logout bridge has a pending logout. The Bridge actions create, query and flag bridge
 * and relay tokens through the logout bridge service, and every action turns an exception into
 * ServerError.
 */
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Duende.IdentityModel.Client;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using OAuthAgent.Configuration;
using OAuthAgent.Extensions;
using OAuthAgent.Services;
using OAuthAgent.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using static OAuthAgent.Extensions.OptionsExtensions;

namespace OAuthAgent.Controllers;

[ApiController]
public class LoginController : BaseApiController
{
    private readonly IOidcService _oidcService;
    private readonly ICookieService _cookieService;
    private readonly IAntiforgery _antiforgery;
    private readonly IModelFactory _modelFactory;
    private readonly ILogoutBridgeService _logoutBridgeService;
    /// <summary>
    /// Header that carries one bridge token to BridgeStatus; when it is non-blank it overrides the
    /// bridgeToken query value.
    /// </summary>
    private const string LogoutBridgeTokenHeaderName = "X-OAUTHAGENT-LOGOUT-BRIDGE";
    /// <summary>
    /// Header that carries a comma-separated list of bridge tokens to Status, where
    /// ParseBridgeTokensHeader splits it.
    /// </summary>
    private const string LogoutBridgeTokensHeaderName = "X-OAUTHAGENT-LOGOUT-BRIDGE-TOKENS";
    private readonly OAuthAgentOptions _options;
    private readonly ILogger<LoginController> _logger;

    public LoginController(IOidcService oidcService, ICookieService cookieService, IAntiforgery antiforgery, IModelFactory modelFactory, ILogoutBridgeService logoutBridgeService, IOptionsSnapshot<OAuthAgentOptions> optionsAccessor, ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        _oidcService = oidcService ?? throw new ArgumentNullException(nameof(oidcService));
        _cookieService = cookieService ?? throw new ArgumentNullException(nameof(cookieService));
        _antiforgery = antiforgery ?? throw new ArgumentNullException(nameof(antiforgery));
        _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
        _logoutBridgeService = logoutBridgeService ?? throw new ArgumentNullException(nameof(logoutBridgeService));
        // The options snapshot is read once here, so cookie names stay fixed for the lifetime of
        // this controller instance.
        _options = optionsAccessor?.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));
        _logger = loggerFactory.CreateLogger<LoginController>() ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<LoginController>.Instance;
    }

    [HttpPost]
    [IgnoreAntiforgeryToken]
    [Route("[controller]/Start")]
    public async Task<IActionResult> StartLogin([FromBody] LoginViewModel inputViewModel)
    {
        try
        {
            if (!ModelState.IsValid)
            {
                return BadRequest("Provided parameters are not valid.", _modelFactory.Create(ModelState));
            }

            // When the Origin header is absent, origin stays an empty StringValues and is passed
            // on unchanged.
            Request.Headers.TryGetValue("Origin", out var origin);

            // A null body or missing ExtraParams becomes an empty dictionary, so Parameters always
            // receives a collection.
            var state = await _oidcService.CreateAuthorizeStateAsync(origin, new Parameters(inputViewModel?.ExtraParams ?? new Dictionary<string, string>()));
            // The verifier must outlive this request: EndLogin reads it from this cookie on a
            // later call, and without the cookie it returns "Missing code verifier."
            await _cookieService.SaveLoginCookieAsync(HttpContext, state.CodeVerifier, state.State);

            return Ok(_modelFactory.Create(state));
        }
        catch (Exception e)
        {
            return ServerError("Failed to initiate login.", e);
        }
    }

    [HttpPost]
    [IgnoreAntiforgeryToken]
    [Route("[controller]/End")]
    public async Task<IActionResult> EndLogin([FromBody] EndLoginInputViewModel inputViewModel)
    {
        try
        {
            if (!ModelState.IsValid)
            {
                return BadRequest("Provided parameters are not valid.", _modelFactory.Create(ModelState));
            }

            var response = new EndLoginViewModel();

            // The page URL chooses one of three outcomes: an OAuth response leads to the token
            // exchange; an error of "login_required", compared case-insensitively, gives 200 with
            // IsLogonPromptRequired; any other error, or neither, gives 400.
            if (inputViewModel.PageUrl.IsOauthResponse(out var urlData))
            {
                if (!Request.Cookies.TryGetValue(_options.LoginCookieName(), out var cookieValue))
                {
                    return BadRequest("Missing code verifier.");
                }

                // The decrypted cookie supplies the code verifier that StartLogin saved, which
                // must pair with urlData.Code for the token endpoint to accept the exchange.
                var loginCookie = await _cookieService.DecryptCookieValueAsync<EndLoginCookieViewModel>(cookieValue);
                Request.Headers.TryGetValue("Origin", out var origin);

                // Origin is forwarded here as it was in StartLogin; on failure the result's error
                // text is returned as a 400 and no cookies are written.
                var result = await _oidcService.RequestTokenAsync(urlData.Code, loginCookie.CodeVerifier, origin);
                if (!result.Succeeded)
                {
                    return BadRequest(result.Error);
                }

                // GetAndStoreTokens sets the antiforgery cookie on the response; the request token
                // is preferred, and the cookie token is used only when the request token is null.
                var antiForgery = _antiforgery.GetAndStoreTokens(HttpContext);
                response.Antiforgery = antiForgery.RequestToken ?? antiForgery.CookieToken;
                await _cookieService.SaveAntiforgeryCookieAsync(HttpContext, response.Antiforgery);

                // Token cookies are written only after a successful exchange; the login cookie is
                // deleted last, so a repeated EndLogin call fails at the missing-cookie check.
                await _cookieService.SaveAccessTokenCookieAsync(HttpContext, result.Value.AccessToken);
                await _cookieService.SaveRefreshTokenCookieAsync(HttpContext, result.Value.RefreshToken);
                await _cookieService.SaveIdentityTokenCookieAsync(HttpContext, result.Value.IdentityToken);
                await _cookieService.DeleteLoginCookieAsync(HttpContext);

                response.IsLoggedIn = true;
            }
            else if (inputViewModel.PageUrl.IsError(out var error))
            {
                if (string.Equals("login_required", error, StringComparison.OrdinalIgnoreCase))
                {
                    response.IsLoggedIn = false;
                    response.IsLogonPromptRequired = true;
                }
                else
                {
                    return BadRequest("Request is missing oauth response.");
                }
            }
            else
            {
                return BadRequest("Request is missing oauth response.");
            }

            return Ok(response);
        }
        catch (Exception e)
        {
            return ServerError("Failed to complete login.", e);
        }
    }

    [HttpPost]
    [Route("[controller]/Status")]
    public async Task<IActionResult> Status([FromHeader(Name = LogoutBridgeTokensHeaderName)] string? headerBridgeTokens = null)
    {
        try
        {
            // A fresh antiforgery token is issued on every call, logged in or not, so a client can
            // pick one up before calling the protected endpoints.
            var antiForgery = _antiforgery.GetAndStoreTokens(HttpContext);
            // IsLoggedIn starts as a presence check on the access cookie alone; the validation
            // below may turn it to false.
            var response = new LoginStatusViewModel
            {
                IsLoggedIn = Request.Cookies.ContainsKey(_options.AccessCookieName()),
                Antiforgery = antiForgery.RequestToken ?? antiForgery.CookieToken
            };

            await _cookieService.SaveAntiforgeryCookieAsync(HttpContext, response.Antiforgery);

            if (response.IsLoggedIn)
            {
                var accessToken = await _cookieService.GetAccessTokenFromCookieAsync(HttpContext);
                var refreshToken = await _cookieService.GetRefreshTokenFromCookieAsync(HttpContext);
                var identityToken = await _cookieService.GetIdentityTokenFromCookieAsync(HttpContext);
                var result = await _oidcService.AreTokensValid(accessToken, refreshToken);
                if (result.Succeeded)
                {
                    response.IsTokenValid = result.Value.IsAccessTokenValid;
                    response.IsRefreshTokenValid = result.Value.IsRefreshTokenValid;
                    response.RefreshExpiration = result.Value.RefreshTokenExpiration;
                    // Either valid token counts as logged in: an expired access token with a valid
                    // refresh token gives IsLoggedIn true and IsTokenValid false.
                    response.IsLoggedIn = response.IsTokenValid || response.IsRefreshTokenValid;
                    // The && short-circuits, so the bridge service is only asked about a pending
                    // logout while the session is still logged in; otherwise LogoutRequested is
                    // false.
                    response.LogoutRequested = response.IsLoggedIn && await _logoutBridgeService.HasPendingLogoutRequestAsync(
                        accessToken,
                        refreshToken,
                        identityToken,
                        ParseBridgeTokensHeader(headerBridgeTokens));
                }
                else
                {
                    // A failed validation is logged and reported as logged out, not as a server
                    // error.
                    _logger.LogWarning("Failed to validate OAuthAgent login status tokens: {error}", result.Error);
                    response.IsLoggedIn = false;
                }
            }

            return Ok(response);
        }
        catch (Exception e)
        {
            return ServerError("Failed to get login status.", e);
        }
    }

    [HttpPost]
    [Attributes.ValidateAntiforgeryToken]
    [Route("[controller]/Bridge/Start")]
    public async Task<IActionResult> StartLogoutBridge([FromBody] LogoutBridgeStartInputViewModel? inputViewModel)
    {
        try
        {
            var accessToken = await _cookieService.GetAccessTokenFromCookieAsync(HttpContext);
            var refreshToken = await _cookieService.GetRefreshTokenFromCookieAsync(HttpContext);
            var identityToken = await _cookieService.GetIdentityTokenFromCookieAsync(HttpContext);
            // Any one of the three cookie tokens is enough to start a bridge; a 400 is returned
            // only when all three are blank.
            if (string.IsNullOrWhiteSpace(accessToken) && string.IsNullOrWhiteSpace(refreshToken) && string.IsNullOrWhiteSpace(identityToken))
            {
                return BadRequest("No active OAuth Agent session.");
            }

            // The fingerprint may be null (blank access token or failed user info lookup), and the
            // bridge token is still created in that case.
            var accessFingerprint = await ResolveEffectiveAccessFingerprintAsync(accessToken);
            var bridgeToken = await _logoutBridgeService.CreateBridgeTokenAsync(accessToken, refreshToken, identityToken, accessFingerprint);
            string? relayToken = null;
            // A relay token is made only when both the window id and the logout request token are
            // non-blank; otherwise RelayToken is returned as null.
            if (!string.IsNullOrWhiteSpace(inputViewModel?.VcmWindowId) && !string.IsNullOrWhiteSpace(inputViewModel?.LogoutRequestToken))
            {
                relayToken = await _logoutBridgeService.CreateRelayTokenAsync(
                    accessToken,
                    refreshToken,
                    identityToken,
                    inputViewModel.VcmWindowId,
                    inputViewModel.LogoutRequestToken);
            }

            return Ok(new LogoutBridgeStartViewModel
            {
                BridgeToken = bridgeToken,
                RelayToken = relayToken
            });
        }
        catch (Exception e)
        {
            return ServerError("Failed to start logout bridge.", e);
        }
    }

    [HttpGet]
    [HttpPost]
    [IgnoreAntiforgeryToken]
    [Route("[controller]/Bridge/Status")]
    public IActionResult BridgeStatus([FromQuery(Name = "bridgeToken")] string? bridgeToken, [FromHeader(Name = LogoutBridgeTokenHeaderName)] string? headerBridgeToken = null)
    {
        try
        {
            // For example, a header of "abc" with a query of "xyz" uses "abc"; a blank header
            // falls back to the query value.
            var effectiveBridgeToken = string.IsNullOrWhiteSpace(headerBridgeToken) ? bridgeToken : headerBridgeToken;
            if (string.IsNullOrWhiteSpace(effectiveBridgeToken))
            {
                return BadRequest("Missing bridgeToken.");
            }

            // Status comes only from the bridge token through the service; no cookies of this
            // request are read.
            var status = _logoutBridgeService.GetBridgeStatus(effectiveBridgeToken);
            return Ok(new LogoutBridgeStatusViewModel
            {
                IsLoggedIn = status.IsLoggedIn,
                StableIdentityKey = status.StableIdentityKey,
                EffectiveAccessFingerprint = status.EffectiveAccessFingerprint
            });
        }
        catch (Exception e)
        {
            return ServerError("Failed to get logout bridge status.", e);
        }
    }

    [HttpPost]
    [IgnoreAntiforgeryToken]
    [Route("[controller]/Bridge/Request-Logout")]
    public IActionResult RequestLogout([FromBody] LogoutBridgeRequestLogoutInputViewModel? inputViewModel)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(inputViewModel?.BridgeToken))
            {
                return BadRequest("Missing bridgeToken.");
            }

            // The service's boolean is returned as is; the caller needs no session cookies, only
            // the bridge token.
            var logoutRequested = _logoutBridgeService.RequestLogoutForBridgeToken(inputViewModel.BridgeToken);
            return Ok(new LogoutBridgeRequestLogoutViewModel { LogoutRequested = logoutRequested });
        }
        catch (Exception e)
        {
            return ServerError("Failed to request logout bridge logout.", e);
        }
    }

    [HttpPost]
    [Attributes.ValidateAntiforgeryToken]
    [Route("[controller]/Bridge/Relay/Validate")]
    public async Task<IActionResult> ValidateRelay([FromBody] LogoutRelayValidationInputViewModel inputViewModel)
    {
        try
        {
            // All three values are required; any blank one gives 400 before cookies are read.
            if (string.IsNullOrWhiteSpace(inputViewModel?.RelayToken)
                || string.IsNullOrWhiteSpace(inputViewModel?.VcmWindowId)
                || string.IsNullOrWhiteSpace(inputViewModel?.LogoutRequestToken))
            {
                return BadRequest("Missing logout relay validation input.");
            }

            var accessToken = await _cookieService.GetAccessTokenFromCookieAsync(HttpContext);
            var refreshToken = await _cookieService.GetRefreshTokenFromCookieAsync(HttpContext);
            var identityToken = await _cookieService.GetIdentityTokenFromCookieAsync(HttpContext);
            // The relay token, the current cookie tokens and both ids go to the service, which
            // alone decides validity.
            var isValid = await _logoutBridgeService.ValidateRelayTokenAsync(
                inputViewModel.RelayToken,
                accessToken,
                refreshToken,
                identityToken,
                inputViewModel.VcmWindowId,
                inputViewModel.LogoutRequestToken);

            return Ok(new LogoutRelayValidationViewModel { IsValid = isValid });
        }
        catch (Exception e)
        {
            return ServerError("Failed to validate logout relay.", e);
        }
    }

    /// <summary>
    /// Splits on commas, trims, drops blanks and removes ordinal duplicates: " a, b,,a " becomes
    /// "a", "b". A blank header yields an empty sequence; the result is lazy and is evaluated by
    /// whoever enumerates it.
    /// </summary>
    private static IEnumerable<string> ParseBridgeTokensHeader(string? headerBridgeTokens)
    {
        if (string.IsNullOrWhiteSpace(headerBridgeTokens))
        {
            return Array.Empty<string>();
        }

        return headerBridgeTokens
            .Split(',')
            .Select(bridgeToken => bridgeToken?.Trim())
            .Where(bridgeToken => !string.IsNullOrWhiteSpace(bridgeToken))
            .Distinct(StringComparer.Ordinal)!;
    }

    /// <summary>
    /// Never throws: a blank token, a failed user info call or an exception each log where relevant
    /// and return null, so StartLogoutBridge can go on without a fingerprint.
    /// </summary>
    private async Task<string?> ResolveEffectiveAccessFingerprintAsync(string? accessToken)
    {
        if (string.IsNullOrWhiteSpace(accessToken))
        {
            return null;
        }

        try
        {
            var userInfo = await _oidcService.GetUserInfoAsync(accessToken);
            if (!userInfo.Succeeded)
            {
                _logger.LogWarning("Unable to resolve logout bridge access fingerprint: {error}", userInfo.Error);
                return null;
            }

            return OAuthAccessFingerprintBuilder.Build(userInfo.Value);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Unable to resolve logout bridge access fingerprint.");
            return null;
        }
    }

    /// <summary>
    /// The base class logs through this property, so its ServerError output is tagged with this
    /// controller's category.
    /// </summary>
    protected override Microsoft.Extensions.Logging.ILogger Logger => _logger;
}
