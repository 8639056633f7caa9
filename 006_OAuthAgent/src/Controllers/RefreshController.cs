/*
 * Exchanges the refresh token cookie for a new token set and rewrites the access, refresh and
 * identity token cookies, returning 204 on success. A missing cookie or a refused refresh gives
 * 400 and leaves the cookies unchanged; the action requires a valid antiforgery token.
 */
using Core.Api.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using OAuthAgent.Services;
using System;
using System.Threading.Tasks;

namespace OAuthAgent.Controllers;

public class RefreshController : BaseApiController
{
    private readonly IOidcService _oidcService;
    private readonly ICookieService _cookieService;
    private readonly ILogger<RefreshController> _logger;

    public RefreshController(IOidcService oidcService, ICookieService cookieService, ILoggerFactory loggerFactory)
    : base(loggerFactory)
    {
        _oidcService = oidcService ?? throw new ArgumentNullException(nameof(oidcService));
        _cookieService = cookieService ?? throw new ArgumentNullException(nameof(cookieService));
        _logger = loggerFactory.CreateLogger<RefreshController>() ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<RefreshController>.Instance;
    }

    [HttpPost]
    [Route("[controller]")]
    [Attributes.ValidateAntiforgeryToken]
    public async Task<IActionResult> RefreshToken()
    {
        try
        {
            var refreshToken = await _cookieService.GetRefreshTokenFromCookieAsync(HttpContext);
            if (refreshToken is null) // whitespace is valid
            {
                return BadRequest("No authentication cookie was supplied.");
            }

            // On failure the OIDC service's error text is returned as the 400 body.
            var tokenResponse = await _oidcService.RefreshTokenAsync(refreshToken);
            if (!tokenResponse.Succeeded)
            {
                return BadRequest(tokenResponse.Error);
            }

            await _cookieService.SaveAccessTokenCookieAsync(HttpContext, tokenResponse.Value.AccessToken);
            await _cookieService.SaveRefreshTokenCookieAsync(HttpContext, tokenResponse.Value.RefreshToken);
            await _cookieService.SaveIdentityTokenCookieAsync(HttpContext, tokenResponse.Value.IdentityToken);
            // The login cookie is also removed here, so a login started with StartLogin but not
            // yet completed loses its code verifier.
            await _cookieService.DeleteLoginCookieAsync(HttpContext);

            return NoContent();
        }
        catch (Exception ex)
        {
            return ServerError("Failed to refresh token(s).", ex);
        }
    }

    protected override Microsoft.Extensions.Logging.ILogger Logger => _logger;
}
