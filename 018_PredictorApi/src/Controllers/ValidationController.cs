/*
 * Exposes plan validation over HTTP. One endpoint checks a whole plan. The others pass a step and
 * an event from the query to IPlanService and return the systems, the virtual machines of one
 * host, and the controllers, disks or workloads of one system. Each action sends route values and
 * query parameters to the service and hands the result to IValidationModelFactory to build the
 * response. Errors reach the controller as exceptions and are sorted by type into status codes:
 * NotFoundException gives 404, InvalidModelException gives a body listing validation results,
 * argument and filter errors give 400, and anything else gives a server error.
 */
using Predictor.Api.Constants;
using System;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Hal;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Exceptions;
using Core.Extensions;
using Core.Paging;
using Shared.Api.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.Api.ViewModels.Validation;
using Predictor.Services;
using Shared.Api.Controllers.Query;
using Swashbuckle.AspNetCore.Annotations;
using Microsoft.AspNetCore.Builder;
using Predictor.Models.Validation;
using Predictor.Models;

namespace Predictor.Api.Controllers
{
    [Authorize(Policy = PlansPolicy)]
    [Produces(MediaTypeNames.Plans.Json, MediaTypeNames.Application.Json)]
    [Consumes(MediaTypeNames.Application.Json)]
    public class ValidationController : BaseApiController
    {
        private readonly IPlanService _planService;
        private readonly IValidationModelFactory _modelFactory;
        /// <summary>
        /// Supplies the default page size that GetSystems uses when a request gives none.
        /// </summary>
        private readonly ApiOptions _options;
        
        protected override ILogger Logger { get; }

        public ValidationController(IPlanService planService, IValidationModelFactory modelFactory, IOptionsSnapshot<ApiOptions> optionsAccessor, ILoggerFactory loggerFactory) 
            : base(loggerFactory)
        {
            _planService = planService ?? throw new ArgumentNullException(nameof(planService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            // IOptionsSnapshot is resolved per request scope, so the ApiOptions value read here
            // reflects configuration at the time of this request.
            _options = optionsAccessor?.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));

            Logger = loggerFactory?.CreateLogger<ValidationController>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        [Authorize(Policy = ViewPlansPolicy)]
        [HttpGet, Route("Plans/{planId:int}/Validate", Name = RouteConstants.ValidatePlan)]
        [SwaggerOperation(Tags = new [] { ApiTags.Transformation })]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> Validate(int planId)
        {
            try
            {
                // No ModelState check is made here, because planId is the only input and the :int
                // route constraint already guarantees it is an integer.
                var result = await _planService.ValidateAsync(planId);
                if (result.Succeeded)
                {
                    // A successful validation is answered with 200 and no body.
                    return Ok();
                }

                // An invalid plan is still answered with 200, with a message and the validation
                // results taken from the exception. Callers must therefore read the body rather
                // than the status. The listing endpoints below answer the same exception with 400.
                if (result.Exception() is InvalidModelException ex)
                {
                    return Ok(new
                    {
                        Message = "Prediction plan is not valid.",
                        ValidationResults = _modelFactory.Create(ex.Results)
                    });
                }
                
                // Any other failed result, including one whose exception is not
                // InvalidModelException, is reported as 400 with the result's error list.
                return BadRequest("Could not validate the plan.", result.Errors);
            }
            catch (NotFoundException ex)
            {
                // A NotFoundException from the service becomes a 404 whose text is the exception's
                // own message.
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError("Error occurred validating the plan.", ex);
            }
        }

        [Authorize(Policy = ViewPlansPolicy)]
        [HttpGet, Route("Plans/{planId:int}/[controller]/Systems", Name = RouteConstants.ValidatePlanGetSystems)]
        [SwaggerOperation(Tags = new [] { ApiTags.Transformation })]
        [ProducesResponseType(typeof(PagedResourceCollection<Shared.Api.ViewModels.Systems.SystemViewModel>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetSystems(int planId, PagedValidationParameters parameters)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The configured default is used only when the query omits PageSize. For
                    // example, Page 2 with no PageSize and ApiOptions.PageSize 25 asks for the
                    // second page of 25. An explicit PageSize is passed to PagingConstraints
                    // unchanged.
                    var paging = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
                    // Filter options in the parameters are turned into a filter by the factory. An
                    // InvalidFilterException thrown here or by the service is caught below and
                    // answered with 400.
                    var filtering = _modelFactory.Parse(parameters);
                    // Step and Event come straight from the query and are passed through to the
                    // service together with the filter and the paging.
                    var systems = await _planService.GetValidSystemsAsync(planId, parameters.Step, parameters.Event, filtering, paging);

                    // The factory gets the page of systems along with planId and the original
                    // parameters, so the response is built for the same query.
                    return Ok(_modelFactory.Create(systems, planId, parameters));
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (InvalidModelException ex)
            {
                // Unlike Validate, an invalid plan is answered with 400 here. The body has the
                // same shape as Validate's 200 response.
                return BadRequest(new
                {
                    Message = "Prediction plan is not valid.",
                    ValidationResults = _modelFactory.Create(ex.Results)
                });
            }
            catch (Core.Filter.InvalidFilterException ex)
            {
                // The filter exception itself is passed as a one-element error list.
                return BadRequest("Provided filter options are not valid.", new []{ex});
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // The exception is recorded as a model error keyed by its ParamName, and only the
                // first non-empty line of its message is kept. For example, "Page must be at least
                // 1." followed by a line break and more text is stored as just "Page must be at
                // least 1.". The response then has the same shape as the one for invalid
                // ModelState.
                ModelState.TryAddModelError(ex.ParamName, ex.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).First());
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                // Anything not caught above, including failures in the factory, ends as a server
                // error carrying the exception.
                return ServerError("Failed to get systems.", ex);
            }
        }

        [Authorize(Policy = ViewPlansPolicy)]
        [HttpGet, Route("Plans/{planId:int}/[controller]/Systems/{hostId}/vms", Name = RouteConstants.ValidatePlanGetVirtualMachines)]
        [SwaggerOperation(Tags = new [] { ApiTags.Transformation })]
        [ProducesResponseType(typeof(ResourceCollection<Shared.Api.ViewModels.Systems.SystemViewModel>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetVirtualMachines(int planId, string hostId, ValidationParameters parameters)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Unlike the per-system routes below, hostId has no guid constraint, and the
                    // service result goes straight to the factory with no null check in this
                    // action.
                    var virtualMachines = await _planService.GetValidVirtualMachinesForHostAsync(planId, parameters.Step, parameters.Event, hostId);
                    return Ok(_modelFactory.Create(virtualMachines, planId, hostId, parameters));
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (InvalidModelException ex)
            {
                return BadRequest(new
                {
                    Message = "Prediction plan is not valid.",
                    ValidationResults = _modelFactory.Create(ex.Results)
                });
            }
            catch (NotSupportedException ex)
            {
                // NotSupportedException is caught only in this action, and its message is returned
                // as the 400 text.
                return BadRequest(ex.Message);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Same handling as in GetSystems: the first line of the message is recorded
                // against ParamName.
                ModelState.TryAddModelError(ex.ParamName, ex.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).First());
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get virtual machines.", ex);
            }
        }

        [Authorize(Policy = ViewPlansPolicy)]
        [HttpGet, Route("Plans/{planId:int}/[controller]/Systems/{systemId:guid}/Controllers", Name = RouteConstants.ValidatePlanGetControllers)]
        [SwaggerOperation(Tags = new [] { ApiTags.Transformation })]
        [ProducesResponseType(typeof(ResourceCollection<ViewModels.Profile.ControllerProfileViewModel>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetControllers(int planId, string systemId, ValidationParameters parameters)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // systemId is a string, but the :guid route constraint lets only GUID-shaped
                    // values reach this action. Other values do not match the route.
                    var controllers = await _planService.GetValidControllersForSystemAsync(planId, systemId, parameters.Step, parameters.Event);
                    // A null result and a NotFoundException both give 404. The null case names the
                    // system, and the exception case uses the exception's own message.
                    if (null == controllers)
                    {
                        return NotFound($"Controllers were not found for system '{systemId}'.");
                    }
                    return Ok(_modelFactory.Create(controllers, planId, systemId, parameters));
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (InvalidModelException ex)
            {
                // Same invalid-plan body and 400 status as in GetSystems.
                return BadRequest(new
                {
                    Message = "Prediction plan is not valid.",
                    ValidationResults = _modelFactory.Create(ex.Results)
                });
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // As in GetSystems, only the first line of the message is kept, keyed by
                // ParamName.
                ModelState.TryAddModelError(ex.ParamName, ex.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).First());
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get controllers.", ex);
            }
        }

        [Authorize(Policy = ViewPlansPolicy)]
        [HttpGet, Route("Plans/{planId:int}/[controller]/Systems/{systemId:guid}/Disks", Name = RouteConstants.ValidatePlanGetDisks)]
        [SwaggerOperation(Tags = new [] { ApiTags.Transformation })]
        [ProducesResponseType(typeof(ResourceCollection<ViewModels.Profile.DiskProfileViewModel>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetDisks(int planId, string systemId, ValidationParameters parameters)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Same flow as GetControllers with disks in place of controllers: a
                    // GUID-shaped systemId, a null result as 404, and an invalid plan as 400.
                    var disks = await _planService.GetValidDisksForSystemAsync(planId, systemId, parameters.Step, parameters.Event);
                    if (null == disks)
                    {
                        return NotFound($"Disks were not found for system '{systemId}'.");
                    }
                    return Ok(_modelFactory.Create(disks, planId, systemId, parameters));
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (InvalidModelException ex)
            {
                return BadRequest(new
                {
                    Message = "Prediction plan is not valid.",
                    ValidationResults = _modelFactory.Create(ex.Results)
                });
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Only the first message line is kept, as in GetSystems.
                ModelState.TryAddModelError(ex.ParamName, ex.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).First());
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get disks.", ex);
            }
        }

        [Authorize(Policy = ViewPlansPolicy)]
        [HttpGet, Route("Plans/{planId:int}/[controller]/Systems/{systemId:guid}/Workloads", Name = RouteConstants.ValidatePlanGetWorkloads)]
        [SwaggerOperation(Tags = new [] { ApiTags.Transformation })]
        [ProducesResponseType(typeof(ResourceCollection<WorkloadViewModel>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetWorkloads(int planId, string systemId, ValidationParameters parameters)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Same flow again for workloads. Step and Event from the query are passed to
                    // the service unchanged.
                    var workloads = await _planService.GetValidWorkloadsForSystemAsync(planId, systemId, parameters.Step, parameters.Event);
                    if (null == workloads)
                    {
                        return NotFound($"Workloads were not found for system '{systemId}'.");
                    }
                    return Ok(_modelFactory.Create(workloads, planId, systemId, parameters));
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (InvalidModelException ex)
            {
                return BadRequest(new
                {
                    Message = "Prediction plan is not valid.",
                    ValidationResults = _modelFactory.Create(ex.Results)
                });
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Same model-error recording as in the other listing actions.
                ModelState.TryAddModelError(ex.ParamName, ex.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).First());
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get workloads.", ex);
            }
        }
    }
}
