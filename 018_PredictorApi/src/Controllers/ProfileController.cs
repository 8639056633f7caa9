using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.Api.ViewModels.Profile;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels.Jobs;
using Predictor.Services;
using Swashbuckle.AspNetCore.Annotations;
using Core;
using Core.Api.Controllers;
using Core.Api.Controllers.Query;
using Core.Api.ViewModels;
using Core.Exceptions;
using Core.Extensions;
using Core.Attributes;
using Core.Paging;
using Hal;
using Shared.Api.Configuration;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// Used to manage system profiles.
    /// </summary>
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class ProfileController : BaseApiController
    {
        /// <summary>
        /// Every route carries {systemId:guid}, so a systemId that isn't a GUID never matches and
        /// routing answers 404 before any action runs. The class-level policy and each action's
        /// ViewPlans or EditPlans policy must both pass.
        /// </summary>
        private readonly ISystemProfileService _service;
        private readonly IAutoAssignSystemProfileService _autoAssignService;
        private readonly ApiOptions _options;
        private readonly IProfileModelFactory _modelFactory;
        private readonly IJobModelFactory _jobModelFactory;

        /// <summary>
        /// All five dependencies are required. A null one fails construction with
        /// ArgumentNullException instead of failing later inside an action.
        /// </summary>
        public ProfileController(
            ISystemProfileService service,
            IAutoAssignSystemProfileService autoAssignService,
            IProfileModelFactory modelFactory,
            IJobModelFactory jobModelFactory,
            IOptionsSnapshot<ApiOptions> optionsAccessor,
            ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _autoAssignService = autoAssignService ?? throw new ArgumentNullException(nameof(autoAssignService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            _jobModelFactory = jobModelFactory ?? throw new ArgumentNullException(nameof(jobModelFactory));
            // A null accessor and a null Value both end in this ArgumentNullException, which names
            // the accessor in either case.
            _options = optionsAccessor?.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));
            Logger = loggerFactory.CreateLogger<ProfileController>();
        }

        /// <summary>
        /// The override makes log entries carry this controller's category rather than the base
        /// class's.
        /// </summary>
        protected override ILogger Logger { get; }

        /// <summary>
        /// Gets all available system profiles.
        /// </summary>
        /// <returns>Profiles for all available systems.</returns>
        /// <response code="200">Returns a collection of profiles for all available systems.</response>
        /// <response code="400">System ids are not valid.</response>
        /// <response code="404">No systems were found.</response>
        /// <response code="500">Error occurred while getting the profiles.</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("SystemProfiles", Name = "Predictor.GetAllSystemProfiles")]
        [ProducesResponseType(typeof(ResourceCollection<SystemProfileOverviewViewModel>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(InvalidInputViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> Get(GetSystemProfilesParameters parameters)
        {
            try
            {
                // Query-string binding errors answer 400 before any paging, filtering or sorting
                // is built.
                if (!ModelState.IsValid)
                    return BadRequest("Provided options are not valid.", ModelState);

                // When the query has no PageSize, the configured ApiOptions.PageSize applies.
                // IOptionsSnapshot is recomputed per request, so a changed setting takes effect on
                // the next call. For example, no PageSize with a configured 25 gives pages of 25
                // items at parameters.Page.
                var pageConstraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
                // Both casts pass the same parameters object. Only the static type picks which
                // Parse overload runs, one giving the filtering constraints and the other the
                // sorting constraints. Dropping a cast changes which overload is bound.
                var filteringConstraints = _modelFactory.Parse((ISearchParameters)parameters);
                var sortingConstraints = _modelFactory.Parse((ISortParameters)parameters);
                var models = await _service.FindSystemProfilesAsync(pageConstraints, filteringConstraints, sortingConstraints);

                return Ok(_modelFactory.Create(models, parameters));
            }
            catch (Core.Filter.InvalidFilterException ex)
            {
                // An invalid filter, raised while parsing or while querying, answers 400 instead
                // of 500. C# requires this catch to stay ahead of the general one.
                return BadRequest("Provided search options are not valid.", ex);
            }
            catch (Exception ex)
            {
                // Every other failure, including one inside the service or the factory, answers
                // 500.
                return ServerError("Failed to get system profiles.", ex);
            }
        }

        /// <summary>
        /// Gets the profile for a specific system.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <returns>Profile for the specified <paramref name="systemId"/>.</returns>
        /// <response code="200">Returns a collection of profiles for all available systems.</response>
        /// <response code="400">System ids are not valid.</response>
        /// <response code="404">The specified <paramref name="systemId"/> was not found.</response>
        /// <response code="500">Error occurred while getting the profile.</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/[controller]", Name = "Predictor.GetSystemProfile")]
        [ProducesResponseType(typeof(ResourceCollection<SystemProfileViewModel>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(InvalidInputViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> GetSystemProfile(string systemId)
        {
            try
            {
                // The profile is loaded without hardware definitions, and auto-assignment then
                // runs on it, so this GET can write. When ApplyAsync changes the profile, the
                // change is saved before the response is built.
                var model = await _service.FindBySystemIdAsync(systemId, skipMerge: false);

                if (model is null)
                    return NotFound($"Profile for system '{systemId}' was not found.");

                // # if i just found the profile, update it with hardware definitions
                if (model is not null)
                {
                    Logger.LogDebug($"Assigning hardware definitions to system '{systemId}' profile.");
                    // ApplyAsync gets a one-element list and returns the profiles it changed. A
                    // count of zero means nothing was assigned, so the save is skipped and a plain
                    // read causes no write.
                    var updatedProfiles = await _autoAssignService.ApplyAsync([model]);
                    if (updatedProfiles.Count > 0)
                    {
                        Logger.LogDebug($"Hardware definitions assigned to system '{systemId}' profile.  Saving profile.");

                        // # save profile
                        var result = await _service.UpdateSystemProfileAsync(model);
                        // A failed save is only logged. The request still answers 200 with the
                        // model as ApplyAsync left it, so the returned values can differ from what
                        // is stored.
                        if (result.Succeeded)
                        {
                            Logger.LogDebug($"System '{systemId}' profile saved.");
                        }
                        else
                        {
                            Logger.LogError($"Unable to save hardware definitions to profile for system '{systemId}'.", result.Exception());
                        }
                    }
                }

                // This is the same instance ApplyAsync worked on, so any hardware it assigned
                // shows in the response whether or not the save succeeded.
                return Ok(_modelFactory.Create(model));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get system profile for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Gets cpu profile for a system.
        /// </summary>
        /// <returns>Cpu profile for a system.</returns>
        /// <response code="200">Returns the cpu profile for the system.</response>
        /// <response code="400">System id is not valid.</response>
        /// <response code="404">Cpu profile for the system was not found.</response>
        /// <response code="500">Error occurred while getting the data.</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/[controller]/Cpu", Name = "Predictor.GetCpuProfile")]
        [ProducesResponseType(typeof(CpuProfileViewModel), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(InvalidInputViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> GetCpuProfile(string systemId)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest("Provided options are not valid.", ModelState);

                // Two paths lead to 404: a null result here and a NotFoundException from the
                // service. A NotSupportedException becomes 400, and anything else becomes 500.
                var model = await _service.GetCpuProfileAsync(systemId);
                if (model is null)
                    return NotFound($"Cpu profile for system '{systemId}' was not found.");

                return Ok(_modelFactory.Create(model, systemId));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (NotSupportedException ex)
            {
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get cpu profile for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Gets instance profile for a system.
        /// </summary>
        /// <returns>Instance profile for a system.</returns>
        /// <response code="200">Returns the instance profile for the system.</response>
        /// <response code="400">System id is not valid.</response>
        /// <response code="404">Instance profile for the system was not found.</response>
        /// <response code="500">Error occurred while getting the data.</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/[controller]/Instances", Name = "Predictor.GetInstanceProfile")]
        [ProducesResponseType(typeof(InstanceProfileViewModel), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(InvalidInputViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> GetInstanceProfile(string systemId)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest("Provided options are not valid.", ModelState);

                // Same mapping as the cpu read: null or NotFoundException gives 404,
                // NotSupportedException gives 400.
                var model = await _service.GetInstanceProfileAsync(systemId);
                if (model is null)
                    return NotFound($"Instance profile for system '{systemId}' was not found.");

                return Ok(_modelFactory.Create(model, systemId));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (NotSupportedException ex)
            {
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get instance profile for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Gets controller profiles for a system.
        /// </summary>
        /// <returns>Controller profiles for a system.</returns>
        /// <response code="200">Returns the controller profiles for the system.</response>
        /// <response code="400">System id is not valid.</response>
        /// <response code="404">Controller profiles for the system were not found.</response>
        /// <response code="500">Error occurred while getting the data.</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/[controller]/Controllers", Name = "Predictor.GetControllerProfiles")]
        [ProducesResponseType(typeof(ResourceCollection<ControllerProfileViewModel>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(InvalidInputViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> GetControllerProfiles(string systemId)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest("Provided options are not valid.", ModelState);

                var models = await _service.GetControllerProfilesAsync(systemId);
                // Only null counts as not found. An empty collection is returned as 200 with no
                // items.
                if (models is null)
                    return NotFound($"Controller profiles for system '{systemId}' was not found.");

                return Ok(_modelFactory.Create(models, systemId));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (NotSupportedException ex)
            {
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get controller profiles for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Gets controller profile for a system.
        /// </summary>
        /// <returns>Controller profile for a system.</returns>
        /// <response code="200">Returns the controller profile for the system.</response>
        /// <response code="400">System id is not valid.</response>
        /// <response code="404">Controller profiles for the system were not found.</response>
        /// <response code="500">Error occurred while getting the data.</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/[controller]/Controllers/{name}", Name = "Predictor.GetControllerProfile")]
        [ProducesResponseType(typeof(ControllerProfileViewModel), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(InvalidInputViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> GetControllerProfile(string systemId, [Sanitize] string name)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest("Provided options are not valid.", ModelState);

                // The name comes from the route. An unknown name gives null here and therefore
                // 404.
                var model = await _service.GetControllerProfileAsync(systemId, name);
                if (model is null)
                    return NotFound($"Controller profile '{name}' for system '{systemId}' was not found.");

                return Ok(_modelFactory.Create(model, systemId));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (NotSupportedException ex)
            {
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get controller profile '{name}' for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Gets disk profiles for a system.
        /// </summary>
        /// <returns>Disk profiles for a system.</returns>
        /// <response code="200">Returns the disk profiles for the system.</response>
        /// <response code="400">System id is not valid.</response>
        /// <response code="404">Disk profiles for the system were not found.</response>
        /// <response code="500">Error occurred while getting the data.</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/[controller]/Disks", Name = "Predictor.GetDiskProfiles")]
        [ProducesResponseType(typeof(ResourceCollection<DiskProfileViewModel>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(InvalidInputViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> GetDiskProfiles(string systemId)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest("Provided options are not valid.", ModelState);

                var models = await _service.GetDiskProfilesAsync(systemId);
                // Same null-only rule: an empty collection is a 200. Unlike the cpu, instance and
                // controller reads, there is no NotSupportedException catch, so one thrown here
                // answers 500.
                if (models is null)
                    return NotFound($"Disk profiles for system '{systemId}' was not found.");

                return Ok(_modelFactory.Create(models, systemId));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get disk profiles for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Gets disk profiles for a system.
        /// </summary>
        /// <returns>Disk profiles for a system.</returns>
        /// <response code="200">Returns the disk profiles for the system.</response>
        /// <response code="400">System id is not valid.</response>
        /// <response code="404">Disk profiles for the system were not found.</response>
        /// <response code="500">Error occurred while getting the data.</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/[controller]/Disk/{name}", Name = "Predictor.GetDiskProfile")]
        [ProducesResponseType(typeof(ResourceCollection<DiskProfileViewModel>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(InvalidInputViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> GetDiskProfile(string systemId, [Sanitize] string name)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest("Provided options are not valid.", ModelState);

                // A null result or a NotFoundException gives 404. As with the disk collection, a
                // NotSupportedException answers 500 here.
                var model = await _service.GetDiskProfileAsync(systemId, name);
                if (model is null)
                    return NotFound($"Disk profile '{name}' for system '{systemId}' was not found.");

                return Ok(_modelFactory.Create(model, systemId));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get disk profile '{name}' for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Updates profile for a system.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <param name="viewModel">Updated profile information.</param>
        /// <returns>Updated profile for the specified <paramref name="systemId"/>.</returns>
        /// <response code="200">Returns the updated profile.</response>
        /// <response code="400">System id or profile are not valid.</response>
        /// <response code="404">The specified <paramref name="systemId"/> was not found.</response>
        /// <response code="500">Error occurred while updating the profile.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpPut]
        [Route("Systems/{systemId:guid}/[controller]", Name = "Predictor.EditSystemProfile")]
        [ProducesResponseType(typeof(SystemProfileViewModel), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> Put(string systemId, [FromBody] EditSystemProfileInputViewModel viewModel)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest("Provided system profile is not valid.", ModelState);

                var cpuProfile = _modelFactory.Parse(viewModel.Cpu);
                var instanceProfile = _modelFactory.Parse(viewModel.Instance);
                // An omitted Controllers or Disks array stays null, while an empty array becomes
                // an empty list. The service receives these as different values.
                var controllerProfiles = viewModel.Controllers?.Select(_modelFactory.Parse).ToList();
                var diskProfiles = viewModel.Disks?.Select(_modelFactory.Parse).ToList();

                // All four parts go to the service in one call and come back as one result.
                var result = await _service.UpdateSystemProfileAsync(systemId, cpuProfile, instanceProfile, controllerProfiles, diskProfiles);

                // # if profile was updated, return updated profile to the caller
                if (result.Succeeded)
                {
                    // The profile is reread after a successful update so the response shows the
                    // stored state. This reread doesn't run auto-assignment.
                    var model = await _service.FindBySystemIdAsync(systemId, skipMerge: false);
                    // If the profile can't be found right after a successful update, the caller
                    // gets 404 rather than 200.
                    if (model is null)
                        return NotFound($"Profile for system '{systemId}' was not found.");

                    return Ok(_modelFactory.Create(model));
                }

                // A failed result is a 400 carrying the service's errors. Only thrown exceptions
                // reach the 404 and 500 paths.
                return BadRequest($"Profile for system '{systemId}' could not be updated.", result.Errors);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to update profile for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Resets everything that was edited for the system.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <returns>Empty.</returns>
        /// <response code="200">Reset the system.</response>
        /// <response code="400">System was not reset.</response>
        /// <response code="404">System was not found.</response>
        /// <response code="500">Error occurred while reseting the system.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpDelete]
        [Route("Systems/{systemId:guid}/[controller]", Name = "Predictor.DeleteSystemProfile")]
        [ProducesResponseType(typeof(void), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> Delete(string systemId)
        {
            try
            {
                // The result is checked in order: success gives an empty 200, a not-found failure
                // gives 404 with that failure's message, and any other failure gives 400 with its
                // errors. Not-found arrives inside the result here, and there is no
                // NotFoundException catch, so one thrown by the service answers 500.
                var result = await _service.DeleteSystemProfileAsync(systemId);

                // # return empty response
                if (result.Succeeded)
                    return Ok();

                // # not found
                if (result.IsNotFoundFailure())
                    return NotFound(result.Exception().Message);

                return BadRequest($"Profile for system '{systemId}' could not be reset.", result.Errors);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to reset profile for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Updates cpu profile for a system.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <param name="viewModel">Updated cpu profile information.</param>
        /// <returns>Updated profile for the specified <paramref name="systemId"/>.</returns>
        /// <response code="200">Returns the updated profile.</response>
        /// <response code="400">System id or cpu profile are not valid.</response>
        /// <response code="404">The specified <paramref name="systemId"/> was not found.</response>
        /// <response code="500">Error occurred while updating the cpu profile.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpPut]
        [Route("Systems/{systemId:guid}/[controller]/Cpu", Name = "Predictor.EditSystemCpuProfile")]
        [ProducesResponseType(typeof(CpuProfileViewModel), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> PutCpuProfile(string systemId, [FromBody] EditCpuProfileInputViewModel viewModel)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest("Provided cpu profile is not valid.", ModelState);

                var cpuProfile = _modelFactory.Parse(viewModel);
                // Only the cpu part is sent. The other three arguments are null, the same value
                // Put sends for omitted controllers and disks.
                var result = await _service.UpdateSystemProfileAsync(systemId, cpuProfile, null, null, null);

                // # if profile was updated, return updated profile to the caller
                if (result.Succeeded)
                {
                    // The response is the cpu profile alone, reread after the update, not the
                    // whole system profile. A null reread answers 404 even though the update
                    // succeeded.
                    var model = await _service.GetCpuProfileAsync(systemId);
                    if (model is null)
                        return NotFound($"Profile for system '{systemId}' was not found.");

                    return Ok(_modelFactory.Create(model, systemId));
                }

                // A failed update is a 400 with the service's errors. A NotFoundException thrown
                // during the update or the reread gives 404.
                return BadRequest($"Cpu profile for system '{systemId}' could not be updated.", result.Errors);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to update cpu profile for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Removes the user defined cpu profile.  The system will automatically assign a profile based on hardware definitions if 
        /// the system had the hardware assigned.  If the hardware information is not set, then no cpu profile will be used for the
        /// system.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <returns>Empty.</returns>
        /// <response code="200">Cpu profile was reset.</response>
        /// <response code="400">Some data is not valid.</response>
        /// <response code="404">Cpu profile was not found.</response>
        /// <response code="500">Error occurred while deleting the cpu profile.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpDelete]
        [Route("Systems/{systemId:guid}/[controller]/Cpu", Name = "Predictor.DeleteCpuProfile")]
        [ProducesResponseType(typeof(void), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> DeleteCpuProfile(string systemId)
        {
            try
            {
                // Same result mapping as Delete: success 200, not-found failure 404, other
                // failures 400, thrown exceptions 500.
                var result = await _service.DeleteSystemCpuProfileAsync(systemId);

                // # return empty response
                if (result.Succeeded)
                    return Ok();

                // # not found
                if (result.IsNotFoundFailure())
                    return NotFound(result.Exception().Message);

                return BadRequest($"Cpu profile for system '{systemId}' could not be deleted.", result.Errors);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to delete cpu profile for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Updates instance profile for a system.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <param name="viewModel">Updated instance profile information.</param>
        /// <returns>Updated profile for the specified <paramref name="systemId"/>.</returns>
        /// <response code="200">Returns the updated profile.</response>
        /// <response code="400">System id or instance profile are not valid.</response>
        /// <response code="404">The specified <paramref name="systemId"/> was not found.</response>
        /// <response code="500">Error occurred while updating the instance profile.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpPut]
        [Route("Systems/{systemId:guid}/[controller]/Instances", Name = "Predictor.EditSystemInstanceProfile")]
        [ProducesResponseType(typeof(InstanceProfileViewModel), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> PutInstanceProfile(string systemId, [FromBody] EditInstanceProfileInputViewModel viewModel)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest("Provided instance profile is not valid.", ModelState);

                var instanceProfile = _modelFactory.Parse(viewModel);
                // Only the instance part is sent, with cpu, controllers and disks null.
                var result = await _service.UpdateSystemProfileAsync(systemId, null, instanceProfile, null, null);

                // # if profile was updated, return updated profile to the caller
                if (result.Succeeded)
                {
                    // The response is the instance profile alone, reread after the update. Null
                    // answers 404 even after a successful update.
                    var model = await _service.GetInstanceProfileAsync(systemId);
                    if (model is null)
                        return NotFound($"Profile for system '{systemId}' was not found.");

                    return Ok(_modelFactory.Create(model, systemId));
                }

                return BadRequest($"Instance profile for system '{systemId}' could not be updated.", result.Errors);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to update instance profile for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Removes the user defined instance profile.  The system will automatically assign a profile based on hardware definitions if 
        /// the system had the hardware assigned.  If the hardware information is not set, then no instance profile will be used for the
        /// system.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <returns>Empty.</returns>
        /// <response code="200">Instance profile was reset.</response>
        /// <response code="400">Some data is not valid.</response>
        /// <response code="404">Instance profile was not found.</response>
        /// <response code="500">Error occurred while deleting the instance profile.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpDelete]
        [Route("Systems/{systemId:guid}/[controller]/Instances", Name = "Predictor.DeleteInstanceProfile")]
        [ProducesResponseType(typeof(void), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> DeleteInstanceProfile(string systemId)
        {
            try
            {
                // Same result mapping as Delete: success 200, not-found failure 404, other
                // failures 400, thrown exceptions 500.
                var result = await _service.DeleteSystemInstanceProfileAsync(systemId);

                // # return empty response
                if (result.Succeeded)
                    return Ok();

                // # not found
                if (result.IsNotFoundFailure())
                    return NotFound(result.Exception().Message);

                return BadRequest($"Instance profile for system '{systemId}' could not be deleted.", result.Errors);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to delete instance profile for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Updates controller profile for a system.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <param name="name">Controller name.</param>
        /// <param name="viewModel">Updated controller profile information.</param>
        /// <returns>Updated controller profile for the specified <paramref name="systemId"/>.</returns>
        /// <response code="200">Returns the updated profile.</response>
        /// <response code="400">System id or controller profile are not valid.</response>
        /// <response code="404">The specified <paramref name="systemId"/> was not found.</response>
        /// <response code="500">Error occurred while updating the profile.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpPut]
        [Route("Systems/{systemId:guid}/[controller]/Controllers/{name}", Name = "Predictor.EditSystemControllerProfile")]
        [ProducesResponseType(typeof(ControllerProfileViewModel), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> PutControllerProfile(string systemId, [Sanitize] string name, [FromBody] EditSingleControllerProfileInputViewModel viewModel)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest("Provided controller profile is not valid.", ModelState);

                // The route name goes to Parse together with the body, so the controller being
                // edited is identified by the URL.
                var model = _modelFactory.Parse(viewModel, name);
                // A single-element list carries just this controller. Cpu, instance and disks are
                // passed as null.
                var result = await _service.UpdateSystemProfileAsync(systemId, null, null, [model], null);

                // # if profile was updated, return updated profile to the caller
                if (result.Succeeded)
                {
                    // The reread uses the same route name. Null here answers 404 even though the
                    // update succeeded.
                    var controllerProfile = await _service.GetControllerProfileAsync(systemId, name);
                    if (controllerProfile is null)
                        return NotFound($"Controller profile for system '{systemId}' was not found.");

                    return Ok(_modelFactory.Create(controllerProfile, systemId));
                }

                return BadRequest($"Controller profile for system '{systemId}' could not be updated.", result.Errors);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to update controller profile for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Removes the user defined controller profile.  The system will automatically assign a profile based on hardware definitions if 
        /// the system had the hardware assigned.  If the hardware information is not set, then no controller profile will be used for the
        /// system.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <param name="name">Controller name.</param>
        /// <returns>Empty.</returns>
        /// <response code="200">Controller profile was reset.</response>
        /// <response code="400">Some data is not valid.</response>
        /// <response code="404">Controller profile was not found.</response>
        /// <response code="500">Error occurred while deleting the controller profile.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpDelete]
        [Route("Systems/{systemId:guid}/[controller]/Controllers/{name}", Name = "Predictor.DeleteControllerProfile")]
        [ProducesResponseType(typeof(void), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> DeleteControllerProfile(string systemId, [Sanitize] string name)
        {
            try
            {
                // Binding of systemId and name is checked before the delete runs, so a binding
                // error answers 400 without touching the service.
                if (!ModelState.IsValid)
                    return BadRequest("Provided disk profile is not valid.", ModelState);

                // Same result mapping as Delete: success 200, not-found failure 404, other
                // failures 400, thrown exceptions 500.
                var result = await _service.DeleteSystemControllerProfileAsync(systemId, name);

                // # return empty response
                if (result.Succeeded)
                    return Ok();

                // # not found
                if (result.IsNotFoundFailure())
                    return NotFound(result.Exception().Message);

                return BadRequest($"Controller '{name}' profile for system '{systemId}' could not be deleted.", result.Errors);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to delete profile for system '{systemId}' and controller '{name}'.", ex);
            }
        }

        /// <summary>
        /// Updates disk profile for a system.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <param name="name">Disk name.</param>
        /// <param name="viewModel">Updated disk profile information.</param>
        /// <returns>Updated disk profile for the specified <paramref name="systemId"/>.</returns>
        /// <response code="200">Returns the updated profile.</response>
        /// <response code="400">System id or disk profile are not valid.</response>
        /// <response code="404">The specified <paramref name="systemId"/> was not found.</response>
        /// <response code="500">Error occurred while updating the profile.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpPut]
        [Route("Systems/{systemId:guid}/[controller]/Disks/{name}", Name = "Predictor.EditSystemDiskProfile")]
        [ProducesResponseType(typeof(DiskProfileViewModel), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> PutDiskProfile(string systemId, [Sanitize] string name, [FromBody] EditSingleDiskProfileInputViewModel viewModel)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest("Provided disk profile is not valid.", ModelState);

                // The route name goes to Parse together with the body, so the disk being edited is
                // identified by the URL.
                var model = _modelFactory.Parse(viewModel, name);
                // A single-element list carries just this disk. Cpu, instance and controllers are
                // passed as null.
                var result = await _service.UpdateSystemProfileAsync(systemId, null, null, null, [model]);

                // # if profile was updated, return updated profile to the caller
                if (result.Succeeded)
                {
                    // The reread uses the same route name. Null here answers 404 even though the
                    // update succeeded.
                    var diskProfile = await _service.GetDiskProfileAsync(systemId, name);
                    if (diskProfile is null)
                        return NotFound($"Disk profile for system '{systemId}' was not found.");

                    return Ok(_modelFactory.Create(diskProfile, systemId));
                }

                return BadRequest($"Disk profile for system '{systemId}' could not be updated.", result.Errors);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to update disk profile for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Removes the user defined disk profile.  The system will automatically assign a profile based on hardware definitions if 
        /// the system had the hardware assigned.  If the hardware information is not set, then no disk profile will be used for the
        /// system.
        /// </summary>
        /// <param name="systemId">System id.</param>
        /// <param name="name">Disk name.</param>
        /// <returns>Empty.</returns>
        /// <response code="200">Disk profile was reset.</response>
        /// <response code="400">Some data is not valid.</response>
        /// <response code="404">Disk profile was not found.</response>
        /// <response code="500">Error occurred while deleting the disk profile.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpDelete]
        [Route("Systems/{systemId:guid}/[controller]/Disks/{name}", Name = "Predictor.DeleteDiskProfile")]
        [ProducesResponseType(typeof(void), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> DeleteDiskProfile(string systemId, [Sanitize] string name)
        {
            try
            {
                // Binding of systemId and name is checked before the delete runs, so a binding
                // error answers 400 without touching the service.
                if (!ModelState.IsValid)
                    return BadRequest("Provided disk profile is not valid.", ModelState);

                // Same result mapping as Delete: success 200, not-found failure 404, other
                // failures 400, thrown exceptions 500.
                var result = await _service.DeleteSystemDiskProfileAsync(systemId, name);

                // # return empty response
                if (result.Succeeded)
                    return Ok();

                // # not found
                if (result.IsNotFoundFailure())
                    return NotFound(result.Exception().Message);

                return BadRequest($"Disk '{name}' profile for system '{systemId}' could not be deleted.", result.Errors);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to delete profile for system '{systemId}' and disk '{name}'.", ex);
            }
        }

        /// <summary>
        /// Attempts to assign hardware to systems using hardware auto-assign profiles.
        /// </summary>
        /// <param name="systemId">System to assign hardware to.</param>
        /// <returns>Empty.</returns>
        /// <response code="200">The job is executing.</response>
        /// <response code="400">System is not valid.</response>
        /// <response code="404">Unable to find specified system.</response>
        /// <response code="500">Error occurred while requesting the job.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpPost]
        [Route("Systems/{systemId:guid}/[controller]/Assign", Name = "Predictor.AutoAssignSystemProfileHardware")]
        [ProducesResponseType(typeof(void), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(ErrorViewModel), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(ErrorsViewModel), (int)HttpStatusCode.InternalServerError)]
        [SwaggerOperation(Tags = ["Hardware Auto-Assign Profile"])]
        public async Task<IActionResult> AssignHardware(string systemId)
        {
            try
            {
                // The one systemId is wrapped in a single-element array. The call starts a job
                // rather than assigning hardware within this request.
                var result = await _service.AutoAssignHardwareAsync([systemId]);

                if (result.Succeeded)
                {
                    // The 200 body describes the started job, built from result.Value. It doesn't
                    // mean assignment has finished.
                    return Ok(_jobModelFactory.Create(result.Value));
                }

                // # not found
                if (result.IsNotFoundFailure())
                    return NotFound(result.Exception().Message);

                // Failures other than not-found answer 400 with the result's errors. Thrown
                // exceptions answer 500.
                return BadRequest($"Hardware for system '{systemId}' could not be assigned.", result.Errors);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to assign hardware definitions for system '{systemId}'.", ex);
            }
        }
    }
}
