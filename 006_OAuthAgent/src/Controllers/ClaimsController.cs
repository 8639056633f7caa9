/*
 * Serves GET requests at the controller route. It reads the identity token from the request
 * cookies through the cookie service, asks the OIDC service for that token's claims and returns a
 * view model built from them. A missing cookie or a failed claims result becomes a 400 response
 * carrying a message. Any thrown exception becomes a server error through the base controller's
 * ServerError helper.
 */
using System;
using System.Threading.Tasks;
using OAuthAgent.Services;
using OAuthAgent.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Core.Api.Controllers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace OAuthAgent.Controllers
{
    [ApiController]
    public class ClaimsController : BaseApiController
    {
        private readonly IOidcService _oidcService;
        private readonly ICookieService _cookieService;
        private readonly IModelFactory _modelFactory;
        private readonly ILogger<ClaimsController> _logger;

        public ClaimsController(IOidcService oidcService, ICookieService cookieService, IModelFactory modelFactory, 
            ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _oidcService = oidcService ?? throw new ArgumentNullException(nameof(oidcService));
            _cookieService = cookieService ?? throw new ArgumentNullException(nameof(cookieService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            // If the factory yields null, a no-op logger is used so Logger never returns null.
            _logger = loggerFactory.CreateLogger<ClaimsController>() ?? NullLogger<ClaimsController>.Instance;
        }

        [HttpGet]
        [Route("[controller]")]
        [IgnoreAntiforgeryToken]
        public async Task<IActionResult> GetClaims()
        {
            try
            {
                var idToken = await _cookieService.GetIdentityTokenFromCookieAsync(HttpContext);
                // A null token means no identity cookie was found, which is reported before any
                // OIDC work is done.
                if (idToken == null)
                {
                    return BadRequest("No identity cookie was supplied.");
                }

                var result = await _oidcService.GetIdentityTokenClaimsAsync(idToken);
                if (!result.Succeeded)
                {
                    // The OIDC service's own error text is passed straight back to the caller.
                    return BadRequest(result.Error);
                }

                var viewModel = _modelFactory.Create(result.Value);
                return Ok(viewModel);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get claims", ex);
            }
        }

        /// <summary>
        /// Hands the base controller the logger built in the constructor.
        /// </summary>
        protected override ILogger Logger => _logger;
    }
}
