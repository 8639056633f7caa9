using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Exceptions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.Api.ViewModels;
using Predictor.Services;
using Shared.Api.Configuration;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// Used to get prediction advice.
    /// </summary>
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    [Authorize(Policy = "Plans Api Policy")]
    public class AdviceController : BaseApiController
    {
        /// <summary>
        /// Null dependencies fail at construction with ArgumentNullException rather than as a
        /// NullReferenceException on the first request.
        /// </summary>
        private readonly IPredictionService _predictionService;
        private readonly IModelFactory _modelFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdviceController"/> class.
        /// </summary>
        public AdviceController(IPredictionService predictionService, IModelFactory modelFactory, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _predictionService = predictionService ?? throw new ArgumentNullException(nameof(predictionService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));

            // Logger is a get-only override, so it can only be set here;
            // CreateLogger<AdviceController> makes this controller's type the log category.
            Logger = loggerFactory.CreateLogger<AdviceController>();
        }

        /// <summary>
        /// Gets advice for the specified job.
        /// </summary>
        /// <param name="jobId">The ID of the job to get advice results for.</param>
        /// <returns>The result of trying to get advice for the specified job.</returns>
        /// <response code="200">Returns the requested advice result.</response>
        /// <response code="404">If a advice for the job could not be found.</response>
        /// <response code="500">If an unexpected error occurred.</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Jobs/{jobId:int}/[controller]", Name = "Predictor.GetAdvice")]
        [SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(JobAdviceViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(int jobId)
        {
            // Catch order matters: NotFoundException maps to 404 and must precede the Exception
            // catch, which turns anything else into a 500.
            try
            {
                // The advice is not null-checked here; only a thrown NotFoundException produces a
                // 404.
                var advice = await _predictionService.FindAdviceByJobIdAsync(jobId);
                var viewModel = _modelFactory.Create(advice, jobId);
                return Ok(viewModel);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get advice for job '{jobId}'.", ex);
            }
        }

        /// <inheritdoc />
        protected override ILogger Logger { get; }
    }
}
