/*
 * Serves claim data over a read-only JSON or HAL API. Each action asks the claim service for all
 * claims, for those of type Permission, or for one claim by integer id, then passes the result to
 * a lazily built model factory that shapes the response body. Any exception from the service or
 * the factory is caught and returned through ServerError.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Core;
using Core.Extensions;
using Core.Api.Controllers;
using Identity.Services;
using AuthenticationServer.ViewModels.Api;
using CsClaim = Identity.Models.Claim;

namespace AuthenticationServer.Controllers.Api
{
    /// <summary>
    /// Routes resolve to /api/claims, since [controller] takes the class name without its
    /// Controller suffix, and every action requires the named Api Policy.
    /// </summary>
    [Route("/api/[controller]")]
    [Authorize(Policy = "Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class ClaimsController : BaseApiController
    {
        private readonly ILogger<ClaimsController> _logger;
        private readonly IClaimService<CsClaim> _claimService;
        private IModelFactory _modelFactory;

        public ClaimsController(IClaimService<CsClaim> claimService,
                                ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            // Rejecting a missing service here makes a misconfigured container fail at
            // construction rather than on the first request.
            if (claimService == null) throw new ArgumentNullException(nameof(claimService));

            _claimService = claimService;
            _logger = loggerFactory.CreateLogger<ClaimsController>();
        }

        /// <summary>
        /// Get all claims.
        /// </summary>
        [HttpGet(Name = "AuthenticationServer.GetClaims")]
        public async Task<IActionResult> Get()
        {
            try
            {
                var claims = await _claimService.GetAllAsync();

                return Ok(ModelFactory.Create(claims, null));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get all claims", ex);
            }
        }

        /// <summary>
        /// Find permission claims.
        /// </summary>
        [HttpGet]
        [Route("/api/[controller]/permissions", Name = "AuthenticationServer.GetPermissionClaims")]
        public async Task<IActionResult> GetPermissions()
        {
            try
            {
                // Filters on the literal claim type Permission, so this route and Get() share the
                // same response shaping and differ only in which claims are fetched and in the
                // self link.
                var claims = await _claimService.FindByTypeAsync("Permission");

                // This route's address is passed to the factory as the collection's self link; Get()
                // passes null instead.
                return Ok(ModelFactory.Create(claims, Url.Link("AuthenticationServer.GetPermissionClaims", null)));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to find permission claims", ex);
            }
        }

        /// <summary>
        /// Get specific claim.
        /// </summary>
        [HttpGet("{id:int}", Name = "AuthenticationServer.GetClaimById")]
        public async Task<IActionResult> Get(int id)
        {
            try
            {
                var claim = await _claimService.FindByIdAsync(id);

                // The :int route constraint lets only numeric ids reach this action; a numeric id
                // with no stored claim yields a 404 whose message names the id.
                if (claim == null) return NotFound($"Claim with id '{id}' not found");

                return Ok(ModelFactory.Create(claim));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to claim with id '{id}'", ex);
            }
        }

        protected override ILogger Logger => _logger;

        /// <summary>
        /// Built on first access and reused for the rest of the controller instance; it captures
        /// the current Url helper, so it is first touched during a request, and being virtual lets
        /// a subclass supply another factory.
        /// </summary>
        protected virtual IModelFactory ModelFactory => _modelFactory ?? (_modelFactory = new ModelFactory(Url, LoggerFactory));
    }
}
