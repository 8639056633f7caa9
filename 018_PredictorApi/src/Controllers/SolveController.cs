using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.Services;
using Predictor.Api.ViewModels;
using Predictor.Api.ViewModels.Jobs;
using Predictor.Models.Validation;
using Predictor.Services;
using Core.Api.Controllers;
using Core.Api.ViewModels;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// Solving needs EditPlans on top of the class-wide policy.
    /// </summary>
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class SolveController : BaseApiController
    {
        private readonly IPredictionService _service;
        private readonly IPlanService _planService;
        private readonly IJobModelFactory _jobModelFactory;

        public SolveController(IPredictionService service, IPlanService planService, IJobModelFactory jobModelFactory, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _planService = planService ?? throw new ArgumentNullException(nameof(planService));
            _jobModelFactory = jobModelFactory ?? throw new ArgumentNullException(nameof(jobModelFactory));
            Logger = loggerFactory.CreateLogger<SolveController>();
        }

        /// <summary>
        /// Starts solving the specified plan for the backlog of work by job name and submit time
        /// </summary>
        /// <param name="planId">Unique ID of the prediction plan</param>
        /// <param name="logLevel">Optional output logging options</param>
        /// <returns></returns>
        /// <remarks>
        /// The reponse contains a link to periodically check the status of the solver.
        /// 
        /// The `logLevel` query parameter can be specified to change the output logging level
        /// for runtime output of a plan run. Specifying a level will override the default level
        /// on API's host for that run of `Solve`. Note the plan is still solved in a background
        /// process regardless of the specified level.
        /// </remarks>
        /// <response code="200">The status of the solve job</response>
        /// <response code="400">Provided details are invalid</response>
        /// <response code="404">Could not find the specified plan</response>
        /// <response code="500">Unable to start solving</response>
        [Authorize(Policy = "EditPlans")]
        [HttpPost, Route("Plans/{planId:int}/[Controller]", Name = "Predictor.SolveByPlan")]
        [ProducesResponseType(typeof(JobStartedViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Post(int planId, LogLevel? logLevel = null)
        {
            try
            {
                // The plan must be loaded first, because the solve takes the plan object rather
                // than its id. A missing plan ends here with 404.
                var plan = await _planService.FindPlanByIdAsync(planId);
                if (plan == null)
                {
                    return NotFound($"Plan '{planId}' was not found.");
                }

                // A null logLevel leaves the host's default output level in place. This call
                // starts a background solve and returns the started job, not the results.
                var result = await _service.SolveAsync(plan, logLevel);
                if (result.Succeeded)
                {
                    return Ok(_jobModelFactory.Create(result.Value));
                }
                // A solve that could not start, without throwing, is a 400 carrying the service
                // errors.
                return BadRequest("Could not solve the plan.", result.Errors);
            }
            catch (InvalidModelException ex)
            {
                foreach (var result in ex.Results)
                {
                    // Each error is keyed by its first member name only. TryAddModelError stops
                    // adding once the ModelState error limit is reached, so errors past the limit
                    // are dropped.
                    ModelState.TryAddModelError(result.MemberNames.FirstOrDefault(), result.ErrorMessage);
                }
                return BadRequest("Prediction plan is not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Error occurred processing the plan.", ex);
            }
        }

        protected override ILogger Logger { get; }
    }
}
