using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.ViewModels.Jobs;
using Predictor.Jobs;
using Predictor.Services;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// Controller for importing system membership and instance specifications.
    /// </summary>
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class HardwareController : BaseApiController
    {
        #region Fields

        /// <summary>
        /// Both actions start background work and return a job view model. A 200 means the job was
        /// started, not that it finished.
        /// </summary>
        private readonly IJobManagementService _jobService;
        private readonly ISystemProfileService _profileService;
        private readonly IJobModelFactory _jobModelFactory;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareController"/> class with the specified arguments.
        /// </summary>
        /// <param name="jobService"><see cref="IJobManagementService"/> for managing background jobs.</param>
        /// <param name="profileService"><see cref="ISystemProfileService"/> for managing profiles and memberships.</param>
        /// <param name="jobModelFactory"><see cref="IJobModelFactory"/> for creating view models.</param>
        /// <param name="loggerFactory"><see cref="ILoggerFactory"/> for creating loggers.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="jobService"/> is null.
        /// Thrown if <paramref name="profileService"/> is null.
        /// Thrown if <paramref name="jobModelFactory"/> is null.
        /// Thrown if <paramref name="loggerFactory"/> is null.
        /// </exception>
        public HardwareController(IJobManagementService jobService, ISystemProfileService profileService, IJobModelFactory jobModelFactory, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _jobService = jobService ?? throw new ArgumentNullException(nameof(jobService));
            _profileService = profileService ?? throw new ArgumentNullException(nameof(profileService));
            _jobModelFactory = jobModelFactory ?? throw new ArgumentNullException(nameof(jobModelFactory));
            Logger = loggerFactory.CreateLogger<HardwareController>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the logger for this controller.
        /// </summary>
        protected override ILogger Logger { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Imports instance type and subscription membership hardware definitions.
        /// </summary>
        [Authorize(Policy = "EditHardware")]
        [HttpPost("[controller]/import")]
        [ProducesResponseType(typeof(JobStartedViewModel), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Import()
        {
            try
            {
                // Execute
                var jobHandle = await _jobService.StartAsync<ImportHardwareDefinitionsJob>();

                // Return
                return Ok(_jobModelFactory.Create(jobHandle));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to import hardware definitions.", ex);
            }
        }

        /// <summary>
        /// Assigns imported hardware definitions to system profiles based on their names.
        /// </summary>
        /// <param name="systems">The unique identifiers of available systems.</param>
        [Authorize(Policy = "EditHardware")]
        [HttpPost("[controller]/Assign", Name = "Predictor.AutoAssignSystemProfilesHardware")]
        [ProducesResponseType(typeof(JobStartedViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        [SwaggerOperation(Tags = new[] { "Hardware Auto-Assign Profile" })]
        public async Task<IActionResult> AssignHardware([Required][CommaSeparated][NotEmpty] IEnumerable<string> systems)
        {
            try
            {
                // Invalid or missing systems, as judged by the attributes on the parameter, leave
                // ModelState invalid and return 400 without calling the profile service.
                if (ModelState.IsValid)
                {
                    // Execute
                    var systemsArray = systems.ToArray();
                    var result = await _profileService.AutoAssignHardwareAsync(systemsArray);

                    // On success, result.Value is the started job's handle. A failed result
                    // returns 400 listing the service's errors, and only thrown exceptions become
                    // 500.
                    if (result.Succeeded)
                    {
                        // Return
                        return Ok(_jobModelFactory.Create(result.Value));
                    }
                    // For example, systems a and b produce "Hardware for systems [a,b] could not
                    // be assigned."
                    return BadRequest($"Hardware for systems [{String.Join(',', systemsArray)}] could not be assigned.", result.Errors);
                }
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to assign hardware definitions to system profiles.", ex);
            }
        }

        #endregion
    }
}
