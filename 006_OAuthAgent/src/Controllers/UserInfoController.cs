/*
 * Returns the signed-in user's claims. The access token is read from the agent's cookie and sent
 * to the user info endpoint through IOidcService, and the returned claims are mapped to view
 * models. Antiforgery validation is skipped for this GET endpoint. A missing cookie and a failed
 * lookup both give 400, and any exception becomes a server error.
 */
using System;
using System.Threading.Tasks;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Mvc;
using OAuthAgent.Services;
using OAuthAgent.Services.Encryption;
using OAuthAgent.Services.Token;
using OAuthAgent.ViewModels;
using OAuthAgent.Results;

namespace OAuthAgent.Controllers
{
    public class UserInfoController : BaseApiController
    {
        private readonly IOidcService _oidcService;
        private readonly ICookieService _cookieService;
        private readonly IModelFactory _modelFactory;
        private readonly ILogger<UserInfoController> _logger;

        public UserInfoController(IOidcService oidcService,
            ICookieService cookieService,
            IModelFactory modelFactory,
            ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _oidcService = oidcService ?? throw new ArgumentNullException(nameof(oidcService));
            _cookieService = cookieService ?? throw new ArgumentNullException(nameof(cookieService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));

            _logger = loggerFactory.CreateLogger<UserInfoController>();
        }

        [HttpGet, Route("[controller]"), IgnoreAntiforgeryToken]
        public async Task<IActionResult> GetUserInfo()
        {
            try
            {                
                string accessToken = await _cookieService.GetAccessTokenFromCookieAsync(HttpContext);

                // A null token means no access cookie was present, and the user info endpoint is
                // not called.
                if (accessToken == null)
                {
                    return BadRequest("No access cookie was supplied.");
                }

                var result = await _oidcService.GetUserInfoAsync(accessToken);

                if (!result.Succeeded)
                {
                    // The error from the OAuthResult becomes the 400 body.
                    return BadRequest(result.Error);
                }

                var viewModel = _modelFactory.Create(result.Value);

                return Ok(viewModel);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to retrieve user info.", ex);
            }
        }

        /// <summary>
        /// Supplies the base controller with a logger that uses this controller's category.
        /// </summary>
        protected override ILogger Logger => _logger;
    }
}
