/*
 * Serves prediction results for one job and one system: risk and throughput across all workloads
 * on that system. Both actions call IPredictionService.GetRiskForAllWorkloadsAsync with the job
 * and system ids. They differ only in which IModelFactory method shapes the response, CreateRisk
 * or CreateThroughput. A NotFoundException from the service becomes 404, and any other exception
 * becomes a server error that names both ids.
 */
using Predictor.Api.Constants;
using System;
using System.Threading.Tasks;
using Core;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Exceptions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Predictor.Api.ViewModels;
using Predictor.Services;
using Swashbuckle.AspNetCore.Annotations;
using Predictor.Models.Results;

namespace Predictor.Api.Controllers
{
    [Authorize(Policy = PlansPolicy)]
    [Produces(MediaTypeNames.Plans.Json, MediaTypeNames.Application.Json)]
    [Consumes(MediaTypeNames.Application.Json)]
    public class WorkloadResultsController : BaseApiController
    {
        protected override ILogger Logger { get; }
        
        private readonly IPredictionService _predictionService;
        private readonly IModelFactory _modelFactory;

        public WorkloadResultsController(IPredictionService predictionService, IModelFactory modelFactory, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            // The service and the factory are checked at construction, so a missing registration
            // fails there with the parameter name instead of during a request.
            _predictionService = predictionService ?? throw new ArgumentNullException(nameof(predictionService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            
            Logger = loggerFactory.CreateLogger<WorkloadsController>();
        }

        [Authorize(Policy = ViewPlansPolicy)]
        [HttpGet, Route("Jobs/{jobId:int}/Systems/{systemId:guid}/Risk", Name = RouteConstants.GetRiskByIdForSystem)]
        [SwaggerOperation(Tags = new [] { ApiTags.Results })]
        [ProducesResponseType(typeof(SystemRiskViewModel), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetRiskByIdForSystem(int jobId, string systemId)
        {
            try
            {
                // No ModelState check is made here. The route constraints allow only an integer
                // jobId and a GUID-shaped systemId to reach this action, and both values go to the
                // service unchanged.
                var risk = await _predictionService.GetRiskForAllWorkloadsAsync(jobId, systemId);
                // The factory receives the service result together with the same two ids used for
                // the lookup.
                return Ok(_modelFactory.CreateRisk(risk, jobId, systemId));
            }
            catch (NotFoundException ex)
            {
                // A NotFoundException from the service becomes a 404 whose text is the exception's
                // own message.
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get risk for system '{systemId}' and job '{jobId}'.", ex);
            }
        }

        [Authorize(Policy = ViewPlansPolicy)]
        [HttpGet, Route("Jobs/{jobId:int}/Systems/{systemId:guid}/Throughput", Name = RouteConstants.GetThroughputByIdForSystem)]
        [SwaggerOperation(Tags = new [] { ApiTags.Results })]
        [ProducesResponseType(typeof(SystemRiskViewModel), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetThroughputByIdForSystem(int jobId, string systemId)
        {
            try
            {
                // The data fetched here comes from the same service call as in
                // GetRiskByIdForSystem. Only the factory method below differs, so both endpoints
                // start from the same result for a given job and system.
                var throughput = await _predictionService.GetRiskForAllWorkloadsAsync(jobId, systemId);
                // CreateThroughput is given that result along with the job and system ids.
                return Ok(_modelFactory.CreateThroughput(throughput, jobId, systemId));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                // Any exception other than NotFoundException, including one from the factory, is
                // reported as a server error naming both ids.
                return ServerError($"Failed to get throughput for system '{systemId}' and job '{jobId}'.", ex);
            }
        }
    }
}
