/*
 * Serves read-only chargeback data over HAL: pages of per-group results, pages of per-system
 * results within one group, and a top-N summary. Each action asks the service for data, passes the
 * result to the model factory to build the response resource, and returns it with 200. The paged
 * actions first check model state and take the default page size from API options. Any exception
 * is returned as a server error.
 */
using System.Threading.Tasks;
using System;
using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Paging;
using Shared.Api.Configuration;
using Shared.Api.Controllers.Query;
using Hre.Api.ViewModels;
using Hre.Services;

namespace Hre.Api.Controllers
{
    [Authorize(Policy = "Hre Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class ChargeBackController : BaseApiController
    {
        private readonly IHreService _service;
        private readonly IModelFactory _modelFactory;
        /// <summary>
        /// Options snapshot value captured once at construction; it supplies the default page size
        /// when a request leaves PageSize empty.
        /// </summary>
        private readonly ApiOptions _options;

        protected override ILogger Logger { get; }

        public ChargeBackController(IHreService service,
IModelFactory modelFactory, IOptionsSnapshot<ApiOptions> options, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            // Throws when either the snapshot or its Value is null, so _options is never null
            // afterwards.
            _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
            Logger = loggerFactory.CreateLogger<ChargeBackController>();
        }

        /// <summary>Gets the chargeback for a group.</summary>
        /// <returns>A <see cref="Resource"/> containing the chargeback.</returns>
        [Authorize(Policy = "ViewHre")]
        [HttpGet]
        [Route("[Controller]/Groups", Name = "Hre.GetChargeBackResultsByGroup")]
        [ProducesResponseType(typeof(ResourceCollection<GroupChargeBackViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetChargeBackResultsByGroup(PagedParameters parameters)
        {
            try
            {
                if(ModelState.IsValid)
                {
                    // Page size falls back to the configured default: a request with no pageSize
                    // uses _options.PageSize, while pageSize=25 is passed through as 25.
                    PagingConstraints constraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
                    var result = await _service.GetChargeBackByGroupAsync(constraints);

                    var response = _modelFactory.Create(result);

                    return Ok(response);
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get chargeback results by group.", ex);
            }
        }

        /// <summary>Gets the chargeback for the systems of a group.</summary>
        /// <returns>A <see cref="Resource"/> containing the chargeback.</returns>
        [Authorize(Policy = "ViewHre")]
        [HttpGet]
        [Route("[Controller]/Groups/{group}/Systems", Name = "Hre.GetChargeBackResultsBySystem")]
        [ProducesResponseType(typeof(ResourceCollection<SystemChargeBackViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetChargeBackResultsBySystem([Sanitize]string group, PagedParameters parameters)
        {
            try
            {
                if(ModelState.IsValid)
                {
                    PagingConstraints constraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
                    var result = await _service.GetChargeBackBySystemAsync(group, constraints);

                    // Create is overloaded, and the overload used here depends on the static type
                    // of result.
                    var response = _modelFactory.Create(result);

                    return Ok(response);
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get chargeback results by system.", ex);
            }
        }

        /// <summary>Get the Summary chargeback data for the top groups.</summary>
        /// <returns>The chargeback result summary.</returns>
        [Authorize(Policy = "ViewHre")]
        [HttpGet]
        [Route("[Controller]/Summary/{topN}", Name = "Hre.GetChargeBackResultsSummary")]
        [ProducesResponseType(typeof(ResourceCollection<GroupChargeBackViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetChargeBackSummary(int topN)
        {
            try
            {
                // Counts out of range are replaced, not rejected: a topN of 0 or 75 becomes 10,
                // while 1 through 50 pass unchanged. A non-numeric route segment leaves topN at
                // its default of 0, and because model state is not checked here it also ends up as
                // 10.
                if(topN < 1 || topN > 50)
                {
                    topN = 10;
                }

                var summaryData = await _service.GetChargeBackSummaryAsync(topN);
                // topN is passed to the factory as well, so the response reflects the count
                // actually used after clamping.
                var response = _modelFactory.Create(summaryData, topN);

                return Ok(response);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get chargeback results summary.", ex);
            }
        }
    }
}
