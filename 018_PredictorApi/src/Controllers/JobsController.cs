/*
 * Exposes job operations over HTTP: reading a job's status, deleting it, cancelling it and
 * starting it, each delegating to the job management service. Reads need the view policy and
 * changes need the edit policy, on top of the class-level policy. Delete and cancel inspect a
 * result object and map success to 200, a not-found failure to 404 and other failures to 400.
 * Execute instead relies on a thrown NotFoundException for its 404. Any other exception becomes a
 * server error whose message names the job id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Exceptions;
using Core.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.ViewModels.Jobs;
using Predictor.Services;

namespace Predictor.Api.Controllers
{
    [Authorize(Policy = "Plans Api Policy")]
    [Route("[controller]")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class JobsController : BaseApiController
    {
        private readonly IJobManagementService _jobService;
        private readonly IJobModelFactory _modelFactory;

        /// <summary>
        /// Null services fail at construction rather than on first use. The logger is created for
        /// this controller type to back the Logger override.
        /// </summary>
        public JobsController(IJobManagementService jobService, IJobModelFactory modelFactory, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _jobService = jobService ?? throw new ArgumentNullException(nameof(jobService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            Logger = loggerFactory.CreateLogger<JobsController>();
        }

        [Authorize(Policy = "ViewPlans")]
        [HttpGet("{id:int}", Order = 1, Name = "Predictor.GetJob")]
        [ProducesResponseType(typeof(JobStatusViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(int id)
        {
            try
            {
                var level = await _jobService.GetStatusByIdAsync(id).ConfigureAwait(false);
                // A null status is the only not-found signal for this action; for id 7 the body
                // reads "Job '7' not found."
                if (level == null) return NotFound($"Job '{id}' not found.");

                var viewmodel = _modelFactory.Create(level);
                return Ok(viewmodel);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get job '{id}'.", ex);
            }
        }

        [Authorize(Policy = "EditPlans")]
        [HttpDelete("{id:int}")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Delete(int id)
        {
            try
            {
                var result = await _jobService.DeleteByIdAsync(id).ConfigureAwait(false);
                if (result.Succeeded) return Ok();
                // The 404 body is the message of the first NotFoundException among the errors. If
                // the result reports a not-found failure but holds no such exception, First throws
                // and the catch below answers with a server error.
                if (result.IsNotFoundFailure()) return NotFound(result.Errors.OfType<NotFoundException>().First().Message);

                // Any other failed result goes back as a bad request carrying the service's error
                // list.
                return BadRequest($"Could not delete job '{id}'.", result.Errors);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to delete job '{id}'.", ex);
            }
        }

        [Authorize(Policy = "EditPlans")]
        [HttpPost]
        [Route("{id:int}/Cancel", Name = "Predictor.CancelJob")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Cancel(int id)
        {
            try
            {
                var result = await _jobService.CancelAsync(id).ConfigureAwait(false);
                if (result.Succeeded) return Ok();
                // Uses the same mapping as delete: the first NotFoundException's message becomes
                // the 404 body.
                if (result.IsNotFoundFailure()) return NotFound(result.Errors.OfType<NotFoundException>().First().Message);

                return BadRequest($"Could not cancel job '{id}'.", result.Errors);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to cancel job '{id}'.", ex);
            }
        }

        [Authorize(Policy = "EditPlans")]
        [HttpPost]
        [Route("{id}/Execute", Name = "Predictor.ExecuteJob")]
        [ProducesResponseType(typeof(JobStartedViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Execute(string id)
        {
            try
            {
                // The Execute route has no int constraint, so any string id is passed to the
                // service unchanged. The returned job id is then turned into the 200 body by the
                // factory.
                var jobId = await _jobService.StartAsync(id).ConfigureAwait(false);
                var viewmodel = _modelFactory.Create(jobId);
                return Ok(viewmodel);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to start job '{id}'.", ex);
            }
        }

        protected override ILogger Logger { get; }


    }
}
