/*
 * Ends an OAuth agent session: it builds the identity provider's logout URL, invalidates bridge
 * tokens, revokes access and refresh tokens, deletes all agent cookies and returns the URL for the
 * client to follow. Cookie tokens are read before the cookies are deleted, so revocation still has
 * them. When the Referer path starts with /surveyor, the post-logout redirect is replaced by the
 * Surveyor close page on the request's origin whenever the requested redirect is empty, "/", or
 * the root of that origin. Failed revocations are only logged.
 */
using Core.Api.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using OAuthAgent.Configuration;
using OAuthAgent.Extensions;
using OAuthAgent.Services;
using OAuthAgent.ViewModels;
using System;
using System.Threading.Tasks;

namespace OAuthAgent.Controllers;

[ApiController]
public class LogoutController : BaseApiController
{
    /// <summary>
    /// Path that BuildSurveyorLogoutCloseUri puts on the base URI as the post-logout target.
    /// </summary>
    private const string SurveyorLogoutClosePath = "/surveyor/oauth_logout_close.jsp";
    /// <summary>
    /// The same name is read from the request query and appended to the returned logout URL.
    /// </summary>
    private const string StopAtSignedOutQueryParam = "stop_at_signed_out";

    private readonly IOidcService _oidcService;
    private readonly ICookieService _cookieService;
    private readonly ILogoutBridgeService _logoutBridgeService;
    private readonly IModelFactory _modelFactory;
    private readonly OAuthAgentOptions _options;
    private readonly ILogger<LogoutController> _logger;

    public LogoutController(IOidcService oidcService, ICookieService cookieService, ILogoutBridgeService logoutBridgeService, IOptionsSnapshot<OAuthAgentOptions> optionsAccessor, IModelFactory modelFactory, ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        _oidcService = oidcService ?? throw new ArgumentNullException(nameof(oidcService));
        _cookieService = cookieService ?? throw new ArgumentNullException(nameof(cookieService));
        _logoutBridgeService = logoutBridgeService ?? throw new ArgumentNullException(nameof(logoutBridgeService));
        _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
        _options = optionsAccessor?.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));
        _logger = loggerFactory?.CreateLogger<LogoutController>() ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<LogoutController>.Instance;
    }

    [HttpPost]
    [Attributes.ValidateAntiforgeryToken]
    [Route("[controller]")]
    public async Task<IActionResult> Logout(
        [FromQuery(Name = "id_token_hint")] string? idTokenHint = null,
        [FromQuery(Name = "post_logout_redirect_uri")] string? postLogoutRedirectUri = null,
        [FromQuery(Name = StopAtSignedOutQueryParam)] bool stopAtSignedOut = false)
    {
        try
        {
            // Either the access cookie or an id_token_hint is required; without both the request
            // ends with 400 before anything else is called.
            if (!Request.Cookies.ContainsKey(_options.AccessCookieName()) && string.IsNullOrWhiteSpace(idTokenHint))
            {
                return BadRequest($"No authentication '{_options.AccessCookieName()}' cookie or id_token_hint was supplied.");
            }

            var accessToken = await _cookieService.GetAccessTokenFromCookieAsync(HttpContext);
            var refreshToken = await _cookieService.GetRefreshTokenFromCookieAsync(HttpContext);
            var identity = await _cookieService.GetIdentityTokenFromCookieAsync(HttpContext);

            Request.Headers.TryGetValue("Origin", out var origin);
            var redirectUri = ResolvePostLogoutRedirectUri(postLogoutRedirectUri, origin);
            // The identity token from the cookie takes precedence; the query hint is used only
            // when that cookie value is blank.
            var identityHint = string.IsNullOrWhiteSpace(identity) ? idTokenHint : identity;
            var url = await _oidcService.CreateLogoutUrlAsync(identityHint, origin, redirectUri, !stopAtSignedOut);
            if (stopAtSignedOut)
            {
                url = QueryHelpers.AddQueryString(url, StopAtSignedOutQueryParam, "true");
            }

            await _logoutBridgeService.InvalidateBridgeTokensAsync(accessToken, refreshToken, identity);
            // If a revoke call throws rather than returning a failed result, the catch returns 500
            // and the cookie deletion below does not run.
            await TryRevokeTokenAsync(accessToken, "access");
            await TryRevokeTokenAsync(refreshToken, "refresh");
            await _cookieService.DeleteCookiesAsync(HttpContext);

            return Ok(_modelFactory.Create(url));
        }
        catch (Exception e)
        {
            return ServerError("Failed to logout.", e);
        }
    }

    protected override Microsoft.Extensions.Logging.ILogger Logger => _logger;

    private string? ResolvePostLogoutRedirectUri(string? postLogoutRedirectUri, string origin)
    {
        if (!TryGetSurveyorBaseUri(origin, out var baseUri))
        {
            return postLogoutRedirectUri;
        }

        if (string.IsNullOrWhiteSpace(postLogoutRedirectUri))
        {
            return BuildSurveyorLogoutCloseUri(baseUri);
        }

        var requestedUri = postLogoutRedirectUri.Trim();
        if (string.Equals(requestedUri, "/", StringComparison.InvariantCulture))
        {
            return BuildSurveyorLogoutCloseUri(baseUri);
        }

        if (Uri.TryCreate(requestedUri, UriKind.Absolute, out var absoluteUri)
            && absoluteUri.IsWellFormedOriginalString()
            && UriMatchesOriginRoot(absoluteUri, baseUri))
        {
            return BuildSurveyorLogoutCloseUri(baseUri);
        }

        return postLogoutRedirectUri;
    }

    private bool TryGetSurveyorBaseUri(string origin, out Uri baseUri)
    {
        baseUri = null!;

        Request.Headers.TryGetValue("Referer", out var refererHeader);

        if (!Uri.TryCreate(refererHeader.ToString(), UriKind.Absolute, out var refererUri)
            || !refererUri.IsWellFormedOriginalString()
            || !refererUri.AbsolutePath.StartsWith("/surveyor", StringComparison.InvariantCultureIgnoreCase))
        {
            return false;
        }

        if (Uri.TryCreate(origin, UriKind.Absolute, out var originUri) && originUri.IsWellFormedOriginalString())
        {
            baseUri = originUri;
            return true;
        }

        baseUri = new Uri(refererUri.GetLeftPart(UriPartial.Authority));
        return true;
    }

    /// <summary>
    /// Scheme and host compare case-insensitively and ports must be equal; the path must be empty
    /// or only slashes, so "/" matches but "/app" does not.
    /// </summary>
    private static bool UriMatchesOriginRoot(Uri redirectUri, Uri baseUri)
    {
        return string.Equals(redirectUri.Scheme, baseUri.Scheme, StringComparison.InvariantCultureIgnoreCase)
            && string.Equals(redirectUri.Host, baseUri.Host, StringComparison.InvariantCultureIgnoreCase)
            && redirectUri.Port == baseUri.Port
            && string.Equals(redirectUri.AbsolutePath.TrimEnd('/'), string.Empty, StringComparison.InvariantCulture);
    }

    private static string BuildSurveyorLogoutCloseUri(Uri baseUri)
    {
        var callbackUri = new UriBuilder(baseUri)
        {
            Path = SurveyorLogoutClosePath
        };

        // do not use  AbsoluteUri as uri will be encoded with %20
        return callbackUri.Uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.SafeUnescaped).TrimEnd('/');
    }

    /// <summary>
    /// Blank tokens are skipped, and a failed result is logged with its type label instead of
    /// failing the logout.
    /// </summary>
    private async Task TryRevokeTokenAsync(string? token, string tokenType)
    {
        if (string.IsNullOrWhiteSpace(token))
        {
            return;
        }

        var result = await _oidcService.RevokeTokenAsync(token);
        if (!result.Succeeded)
        {
            _logger.LogWarning("Failed to revoke {tokenType} token during logout: {error}", tokenType, result.Error);
        }
    }
}
