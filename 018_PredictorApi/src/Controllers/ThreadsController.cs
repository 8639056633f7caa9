/*
 * Serves two read-only endpoints under SpeedupFactors/{platform}/Threads that return thread
 * speedup data for one platform from ISystemService, shaped into responses by ISystemModelFactory.
 * Get lists which threads-per-core values a platform has, using only the keys of the lookup the
 * service returns. GetByThreads returns the factors stored for one of those values. Both actions
 * take the same path: check model binding, call the service, turn a null result into 404,
 * otherwise pass the data to the factory, and turn any exception into a server error.
 */
using Predictor.Api.Constants;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Predictor.Api.ViewModels.Systems;
using Predictor.Services;
using Swashbuckle.AspNetCore.Annotations;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Hal;
using Predictor.Models.Hardware;

namespace Predictor.Api.Controllers
{
    [Authorize(Policy = PlansPolicy)]
    [Produces(MediaTypeNames.Plans.Json, MediaTypeNames.Application.Json)]
    [Consumes(MediaTypeNames.Application.Json)]
    public class ThreadsController : BaseApiController
    {
        private readonly ISystemService _service;
        private readonly ISystemModelFactory _modelFactory;

        protected override ILogger Logger { get; }

        public ThreadsController(ISystemService systemService, ISystemModelFactory modelFactory, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            // Both dependencies are checked at construction, so a missing registration fails there
            // with the parameter name instead of as a null reference inside an action.
            _service = systemService ?? throw new ArgumentNullException(nameof(systemService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            
            Logger = loggerFactory.CreateLogger<ThreadsController>();
        }

        [Authorize(Policy = "ViewHardware")]
        [HttpGet, Route("SpeedupFactors/{platform}/[controller]", Name = RouteConstants.GetSpeedupFactorThreadsForPlatform)]
        [SwaggerOperation(Tags = new[] { ApiTags.SpeedupFactors })]
        [ProducesResponseType(typeof(ResourceCollection<SpeedupFactorThreadOverviewViewModel>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> Get(PlatformType platform)
        {
            try
            {
                // ModelState is invalid when the platform segment cannot be bound to PlatformType.
                // That case returns 400 with the binding errors and never reaches the service.
                if (ModelState.IsValid)
                {
                    var threadsPerCores = await _service.GetThreadSpeedupFactorsAsync(platform);
                    if (null == threadsPerCores)
                    {
                        // Only a null result means not found. An empty but non-null result still
                        // goes to the factory and is answered with 200.
                        return NotFound($"Threads for platform '{platform}' were not found.");
                    }

                    // Only the threads-per-core keys are passed on, and the values under them are
                    // not used here. For example, a result keyed by 1, 2 and 4 yields three
                    // entries, and GetByThreads serves the factors for each one.
                    return Ok(_modelFactory.Create(threadsPerCores.Keys.ToList(), platform));
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get speedup factor threads for platform '{platform}'.", ex);
            }
        }

        [Authorize(Policy = "ViewHardware")]
        [HttpGet, Route("SpeedupFactors/{platform}/[controller]/{threadsPerCore:int}", Name = RouteConstants.GetSpeedupFactorsForPlatformAndThreads)]
        [SwaggerOperation(Tags = new[] { ApiTags.SpeedupFactors })]
        [ProducesResponseType(typeof(ResourceCollection<decimal>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetByThreads(PlatformType platform, int threadsPerCore)
        {
            try
            {
                // The :int route constraint means a non-integer threadsPerCore segment never
                // matches this route, so this check only catches a platform value that cannot be
                // bound.
                if (ModelState.IsValid)
                {
                    var speedupFactors = await _service.GetThreadSpeedupFactorsAsync(platform, threadsPerCore);
                    if (null == speedupFactors)
                    {
                        return NotFound($"Speedup factors for '{threadsPerCore}' threads per core and platform '{platform}' were not found.");
                    }

                    // The factory receives the factors together with both route values, which are
                    // the same inputs the 404 message names.
                    return Ok(_modelFactory.Create(speedupFactors, platform, threadsPerCore));
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                // This catch also covers failures inside the factory call, because the try block
                // wraps that call as well as the service call.
                return ServerError($"Failed to get speedup factors for platform '{platform}' and '{threadsPerCore}' threads per core.", ex);
            }
        }
    }
}
