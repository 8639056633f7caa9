/*
 * Serves prediction results for the workloads of one system within a job: a list, and a single
 * workload looked up by name. Each action asks IPredictionService for the data and turns it into
 * view models through IModelFactory, passing jobId and systemId along. Both actions map a
 * NotFoundException to a 404 with its message, and any other exception to a server error through
 * the base class. Callers must satisfy both the class policy and each action's ViewPlans policy,
 * since ASP.NET Core requires every applied policy to succeed.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Core.Api.Controllers;
using Core.Api.Filters;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Exceptions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.Constants;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels;
using Predictor.Services;
using Shared.Api.ViewModels;
using Swashbuckle.AspNetCore.Annotations;

namespace Predictor.Api.Controllers
{
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class WorkloadsController : BaseApiController
    {
        private readonly IPredictionService _predictionService;
        private readonly ViewModels.IModelFactory _modelFactory;

        public WorkloadsController(
            IPredictionService predictionService,
            ViewModels.IModelFactory modelFactory,
            ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _predictionService = predictionService ?? throw new ArgumentNullException(nameof(predictionService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));

            // Creates a logger categorised by this controller and exposes it through the
            // overridden Logger property, which has no setter and so is set only here.
            Logger = loggerFactory.CreateLogger<WorkloadsController>();
        }

        protected override ILogger Logger { get; }

        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Jobs/{jobId:int}/Systems/{systemId:guid}/[controller]", Name = RouteConstants.GetWorkloadResults)]
        [SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(Hal.ResourceCollection<WorkloadViewModel>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> Get(int jobId, string systemId)
        {
            try
            {
                var workloads = await _predictionService.GetAllWorkloadsAsync(jobId, systemId);

                return Ok(_modelFactory.Create(workloads, jobId, systemId));
            }
            catch (NotFoundException e)
            {
                return NotFound(e.Message);
            }
            catch (Exception e)
            {
                // The arguments are passed in system-then-job order to match the placeholders, so
                // for job 7 the message ends with "and job '7'."
                const string messageFormat = "Failed to get workloads for system '{0}' and job '{1}'.";

                return ServerError(string.Format(messageFormat, systemId, jobId), e);
            }
        }

        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Jobs/{jobId:int}/Systems/{systemId:guid}/[controller]/{workloadName}", Name = RouteConstants.GetWorkloadResultByName)]
        [ProducesResponseType(typeof(WorkloadResultViewModel), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        [Decode]
        public async Task<IActionResult> GetByName(
            int jobId,
            string systemId,
            [Sanitize]string workloadName)
        {
            try
            {
                // When binding or validation leaves ModelState invalid, the service is not called
                // and a 400 response carries the ModelState errors.
                if (ModelState.IsValid)
                {
                    var workloadResult = await _predictionService.FindWorkloadAsync(jobId, systemId, workloadName);

                    // A null result is a second not-found path, separate from a NotFoundException
                    // thrown by the service; both paths return 404.
                    if (workloadResult == null)
                    {
                        const string messageFormat = "Workload '{0}' for system '{1}' and job '{2}' was not found.";

                        return NotFound(string.Format(messageFormat, workloadName, systemId, jobId));
                    }

                    return Ok(_modelFactory.Create(workloadResult, jobId, systemId));
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (NotFoundException e)
            {
                return NotFound(e.Message);
            }
            catch (Exception e)
            {
                const string messageFormat = "Failed to get workload '{0}' for system '{1}' and job '{2}'.";

                return ServerError(string.Format(messageFormat, workloadName, systemId, jobId), e);
            }
        }
    }
}
