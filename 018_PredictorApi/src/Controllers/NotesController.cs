using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Exceptions;
using Core.Filtering;
using Core.Sorting;
using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels;
using Predictor.Api.ViewModels.Results;
using Predictor.Models.Results;
using Predictor.Services;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// Provides actions to work with prediction notes.
    /// </summary>
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class NotesController : BaseApiController
    {
        private readonly IPredictionService _predictionService;
        private readonly IModelFactory _modelFactory;

        /// <summary>
        /// Initializes a new instance of <see cref="NotesController"/> class.
        /// </summary>
        /// <param name="predictionService">Service to work with predictions data.</param>
        /// <param name="modelFactory">Factory to create view models.</param>
        /// <param name="loggerFactory">Logger factory to log errors.</param>
        /// <exception cref="ArgumentNullException"><paramref name="predictionService"/>, 
        /// <paramref name="modelFactory"/> or <paramref name="loggerFactory"/> is <c>null</c>.</exception>
        public NotesController(IPredictionService predictionService, IModelFactory modelFactory, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            // Dependencies are checked at once, so a missing registration fails when the
            // controller is built rather than on the first request.
            _predictionService = predictionService ?? throw new ArgumentNullException(nameof(predictionService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            // Logger is get-only, so it can only be assigned here; its category is this
            // controller's type.
            Logger = loggerFactory.CreateLogger<NotesController>();
        }

        /// <summary>
        /// Gets notes attached to the specified prediction job.
        /// </summary>
        /// <param name="jobId">Identifier of the prediction job for which to get notes.</param>
        /// <param name="parameters">Options to get notes.</param>
        /// <response code="200">Notes for the specified prediction job are returned as a result of the operation.</response>
        /// <response code="404">If a job with the specified identifier was not found.</response>
        /// <response code="500">If some unexpected server error occurred while processing the request.</response>
        /// <returns>Notes for the specified prediction job.</returns>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Jobs/{jobId:int}/[controller]", Name = "Predictor.GetNotes")]
        [SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(ResourceCollection<NoteViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(int jobId, GetNotesParameters parameters)
        {
            try
            {
                // Parsing runs inside the try, so a failure here is handled by the catch blocks
                // below rather than escaping the action.
                var filteringConstraints = _modelFactory.Parse<NoteViewModel, Note>(parameters);
                var sortingConstraints = _modelFactory.Parse(parameters);

                // A missing job is expected to arrive as NotFoundException, which the first catch
                // turns into 404.
                var notes = await _predictionService.FindNotesByJobIdAsync(jobId, filteringConstraints, sortingConstraints);
                return Ok(_modelFactory.Create(notes, jobId, parameters));
            }
            catch (NotFoundException e)
            {
                // The exception message becomes the reply text as is.
                return NotFound(e.Message);
            }
            catch (Exception e)
            {
                // This catch must stay after the NotFoundException one; every other failure
                // becomes 500, with the job id in the message.
                return ServerError($"Failed to get notes for job '{jobId}'.", e);
            }
        }

        /// <summary>
        /// Gets object that is used to logs exception that occurs in the controller.
        /// </summary>
        protected override ILogger Logger { get; }
    }
}
