using System;
using System.Threading.Tasks;
using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.Services;
using Predictor.Api.ViewModels;
using Predictor.Api.ViewModels.Profile;
using Predictor.Api.ViewModels.Systems;
using Predictor.Services;
using Core.Api.Controllers;
using Core.Api.ViewModels;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// Speedup factors need ViewHardware, not the ViewPlans policy used by the plan result
    /// endpoints.
    /// </summary>
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class SpeedupFactorsController : BaseApiController
    {
        private readonly ISystemService _service;
        private readonly ISystemModelFactory _modelFactory;

        public SpeedupFactorsController(ISystemService systemService, ISystemModelFactory modelFactory, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _service = systemService ?? throw new ArgumentNullException(nameof(systemService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            Logger = loggerFactory.CreateLogger<SpeedupFactorsController>();
        }

        /// <summary>
        /// Returns speedup factor platforms
        /// </summary>
        /// <returns>List of platforms that support specialty speedup factors</returns>
        /// <response code="200">Speedup factor platform collection</response>
        /// <response code="500">Failed to get platforms</response>
        [Authorize(Policy = "ViewHardware")]
        [HttpGet, Route("[controller]", Name = "Predictor.GetSpeedupFactorPlatforms")]
        [ProducesResponseType(typeof(ResourceCollection<SpeedupFactorPlatformViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get()
        {
            try
            {
                // Platforms with no specialty speedup factors are expected to be left out by the
                // service. An empty list is still returned as 200.
                var platforms = await _service.GetThreadSpeedupFactorPlatformsAsync();
                return Ok(_modelFactory.Create(platforms));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get speedup factor platforms.", ex);
            }
        }

        /// <summary>
        /// Returns speedup factors per core for a specified platform
        /// </summary>
        /// <param name="platform">The particular processor platform to get the speedup factors for</param>
        /// <returns>List of per core speedup factors for the platform</returns>
        /// <response code="200">Speedup factors collection</response>
        /// <response code="400">Provided details are invalid</response>
        /// <response code="404">No speedup factors found for the platform</response>
        /// <response code="500">Failed to get speedup factors</response>
        [Authorize(Policy = "ViewHardware")]
        [HttpGet, Route("[controller]/{platform}", Name = "Predictor.GetSpeedupFactorsForPlatform")]
        [ProducesResponseType(typeof(ResourceCollection<ControllerProfileViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetByPlatform(Predictor.Models.Hardware.PlatformType platform)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    var profiles = await _service.GetThreadSpeedupFactorsAsync(platform);
                    // Null means the service knows no profiles for this platform, which is a 404.
                    // An empty collection passes through as 200.
                    if (profiles == null)
                    {
                        return NotFound($"Platform '{platform}' was not found.");
                    }
                    // The platform is passed along so the factory can build links for this
                    // platform's collection.
                    return Ok(_modelFactory.Create(profiles, platform));
                }
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get speedup factors for platform '{platform}'.", ex);
            }
        }

        protected override ILogger Logger { get; }
    }
}
