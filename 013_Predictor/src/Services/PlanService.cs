using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Core.Exceptions;
using Core.Extensions;
using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Microsoft.Extensions.Logging;
using Predictor.Models.Plan;
using Predictor.Models.Profile;
using Predictor.Models.Validation;
using Predictor.Stores.Plan;
using Shared.Models;

namespace Predictor.Services
{
    /// <summary>
    /// Thin layer over the plan store and the model service. Every step, event and system lookup
    /// loads the plan again and asks the model service to rebuild from it, so nothing is cached
    /// between calls.
    /// </summary>
    public class PlanService : IPlanService
    {
        private readonly IPredictionPlanStore _store;
        private readonly ISolveModelService _modelService;
        private readonly IPagingValidator _validator;

        private readonly ILogger<PlanService> _logger;

        /// <summary>
        /// Creates a new instance of <see cref="PlanService"/>.
        /// </summary>
        /// <param name="store">The <see cref="IPredictionPlanStore"/> to use.</param>
        /// <param name="modelService">The <see cref="ISolveModelService"/> to use.</param>
        /// <param name="validator">The <see cref="IPagingValidator"/> to use.</param>
        /// <param name="loggerFactory">The <see cref="ILoggerFactory"/> to use.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="store"/> is <c>null</c>.
        /// <para>-or-</para>
        /// <para>Thrown if <paramref name="modelService"/> is <c>null</c>.</para>
        /// <para>-or-</para>
        /// <para>Thrown if <paramref name="validator"/> is <c>null</c>.</para>
        /// <para>-or-</para>
        /// <para>Thrown if <paramref name="loggerFactory"/> is <c>null</c>.</para>
        /// </exception>
        public PlanService(IPredictionPlanStore store, ISolveModelService modelService, IPagingValidator validator, ILoggerFactory loggerFactory)
        {
            // The factory is checked first so that a null factory reports itself even when other
            // arguments are also null.
            if (loggerFactory == null) throw new ArgumentNullException(nameof(loggerFactory));
            _store = store ?? throw new ArgumentNullException(nameof(store));
            _modelService = modelService ?? throw new ArgumentNullException(nameof(modelService));
            _validator = validator ?? throw new ArgumentNullException(nameof(validator));
            _logger = loggerFactory.CreateLogger<PlanService>();
        }

        /// <summary>
        /// Retrieves all of the <see cref="PredictionPlan"/> objects from the data-store.
        /// </summary>
        /// <returns>Returns the actual list of <see cref="PredictionPlan"/> objects retrieved.</returns>
        public Task<IList<PredictionPlan>> GetAllPlansAsync()
        {
            _logger.LogTrace("Getting all prediction plans.");

            // The store's task is returned without awaiting, so store exceptions surface only when
            // the caller awaits.
            return _store.GetAllAsync();
        }

        public Task<IList<PredictionPlan>> FindAsync(FilteringConstraints<PredictionPlan> filtering = null, SortingConstraints sorting = null)
        {
            _logger.LogTrace("Finding prediction plans.");
            return _store.FindAsync(q => q.Where(filtering).OrderBy(sorting));
        }

        /// <summary>
        /// Find a <see cref="PredictionPlan"/> object by its unique ID within the data-store.
        /// </summary>
        /// <param name="id">The ID of the object.</param>
        /// <returns>Returns the actual <see cref="PredictionPlan"/> retrieved from the data-store.</returns>
        public Task<PredictionPlan?> FindPlanByIdAsync(int id)
        {
            _logger.LogTrace($"Finding prediction plan '{id}'.");

            // Returns null when the plan is missing, unlike the lookup methods below, which throw
            // NotFoundException.
            return _store.FindByIdAsync(id);
        }

        /// <summary>
        /// Creates a new <see cref="PredictionPlan"/> within the data-store.
        /// </summary>
        /// <param name="plan">The actual <see cref="PredictionPlan"/> object to create within the source.</param>
        /// <returns>Returns the <see cref="Result"/> indicating the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="plan"/> is <c>null</c>.</exception>
        public Task<Result> CreatePlanAsync(PredictionPlan plan)
        {
            if (plan == null) throw new ArgumentNullException(nameof(plan));
            _logger.LogTrace($"Creating prediction plan '{plan.Name}'.");

            // Any failure from the store comes back in the Result rather than as an exception from
            // this method.
            return _store.CreateAsync(plan);
        }

        /// <summary>
        /// Delete a <see cref="PredictionPlan"/> by its unique ID within the data-store.
        /// </summary>
        /// <param name="id">The unique ID of the plan to delete.</param>
        /// <returns>Returns the <see cref="Result"/> indicating the result of the asynchronous operation.</returns>
        public Task<Result> DeletePlanByIdAsync(int id)
        {
            _logger.LogTrace($"Deleting prediction plan '{id}'.");

            // No existence check is made here; what happens for an unknown ID is left to the
            // store's Result.
            return _store.DeleteAsync(id);
        }

        /// <summary>
        /// Updates an existing <see cref="PredictionPlan"/> within the data-store.
        /// </summary>
        /// <param name="plan">The actual <see cref="PredictionPlan"/> object to update within the source.</param>
        /// <returns>Returns the <see cref="Result"/> indicating the result of the asynchronous operation.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="plan"/> is <c>null</c>.</exception>
        public Task<Result> UpdatePlanAsync(PredictionPlan plan)
        {
            if (plan == null) throw new ArgumentNullException(nameof(plan));
            // Logged by ID because the plan already exists; creation logs the name instead.
            _logger.LogTrace($"Updating prediction plan '{plan.Id}'.");

            return _store.UpdateAsync(plan);
        }

        /// <summary>
        /// Validates a prediction plan.
        /// </summary>
        /// <param name="id">The ID of the prediction plan to validate.</param>
        /// <returns>Returns a new instance of <see cref="Result"/> indicating the status of the validation.</returns>
        /// <exception cref="NotFoundException">Thrown if the prediction plan was not found.</exception>
        public async Task<Result> ValidateAsync(int id)
        {
            _logger.LogTrace($"Validating prediction plan '{id}'.");

            // A missing plan throws rather than returning a failed Result, so callers can tell
            // "not found" apart from "not valid".
            var plan = await _store.FindByIdAsync(id);
            if (plan == null)
            {
                _logger.LogError($"Plan '{id}' was not found.");
                throw new NotFoundException($"Plan '{id}' was not found.");
            }

            // An invalid model is reported as a failed Result that carries the exception, so
            // validation failures are not thrown to the caller.
            try
            {
                var model = await _modelService.BuildModelAsync(plan, ValidationType.Validation);
                if (model != null) return Result.Success;
            }
            catch (InvalidModelException vex)
            {
                _logger.LogDebug($"Plan '{id}' is not valid." + Environment.NewLine + vex);
                return Result.Failure(vex);
            }

            _logger.LogError($"Could not build model from plan '{id}'.");
            return Result.Failure(new Exception($"Unable to build model for plan '{id}'."));
        }

        /// <summary>
        /// Retrieves the list of valid systems that are available for the current model.
        /// Essentially, this builds the model and then returns the list of systems in the
        /// data sets. This is meant to be used in selection lists for choosing specific
        /// system.
        /// </summary>
        /// <param name="planId">The ID of the prediction plan to retrieve systems for.</param>
        /// <param name="step">The step to retrieve the systems for.</param>
        /// <param name="event">The event to retrieve the systems for.</param>
        /// <param name="filter">The <see cref="FilteringConstraints{TModel}"/> to apply to the list of valid systems.</param>
        /// <param name="paging">The <see cref="PagingConstraints"/> to apply to the list of valid systems.</param>
        /// <returns>Returns the <see cref="PagedList{T}"/> containing the current page
        /// of available systems.</returns>
        /// <exception cref="NotFoundException">Thrown if the plan or step was not found.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <paramref name="step"/>
        /// is invalid.</exception>
        /// <exception cref="InvalidModelException">Thrown if the model is invalid but the
        /// reason could not be marked.</exception>
        /// <exception cref="ModellingException">Thrown if the plan is invalid and could
        /// not be built.</exception>
        public async Task<IPagedList<IExtendedSystem>> GetValidSystemsAsync(int planId, int step, int @event,
            FilteringConstraints<IExtendedSystem>? filter = null, PagingConstraints? paging = null)
        {
            _logger.LogTrace($"Retrieving valid systems for prediction plan '{planId}', step '{step}', and event '{@event}'.");

            // Step and event are checked before the store is queried, so negative values never
            // cost a lookup.
            if (step < 0) throw new ArgumentOutOfRangeException(nameof(step), "Value cannot be less than 0.");
            if (@event < 0) throw new ArgumentOutOfRangeException(nameof(@event), "Value cannot be less than 0.");

            var plan = await _store.FindByIdAsync(planId);
            if (plan == null)
            {
                _logger.LogError($"Plan '{planId}' was not found.");
                throw new NotFoundException($"Plan '{planId}' was not found.");
            }

            // Filtering comes before sorting and counting, so the total and the pages cover only
            // matching systems. The list is built once, so counting and paging do not rebuild the
            // model. Sorting by name keeps page boundaries the same from one call to the next;
            // without it, a system could appear on two pages or none.
            var systems = (await _modelService.BuildModelSystemsAsync(plan, step, @event))
                .AsQueryable()
                .Where(filter)
                .OrderBy(x => x.Name)
                .ToList();

            // Build the paged list.
            var count = systems.LongCount();
            // The total is taken after filtering but before paging, so it is the full match count
            // and not the size of this page. The validated paging replaces the argument and is
            // used for both the slice and the result.
            paging = _validator.Validate(count, paging);
            // Page numbers start at 1. For example, page 3 with a page size of 20 skips 40 systems
            // and returns systems 41 to 60. A short last page returns only what is left.
            return new PagedList<IExtendedSystem>(systems.Skip((paging.PageNumber - 1) * paging.PageSize).Take(paging.PageSize),
                count, paging);
        }

        /// <summary>
        /// Retrieves the list of valid virtual machines for a host that are available for the current model.
        /// Essentially, this builds the model and then returns the list of virtual machines in the
        /// data sets for the given host. This is meant to be used in selection lists for choosing specific
        /// system.
        /// </summary>
        /// <param name="planId">The ID of the prediction plan to retrieve systems for.</param>
        /// <param name="step">The step to retrieve the systems for.</param>
        /// <param name="event">The event to retrieve the systems for.</param>
        /// <param name="hostId">The ID of the host system in which to to retrieve all the virtual machines for.</param>
        /// <returns>Returns the list of available virtual machines.</returns>
        /// <exception cref="NotFoundException">Thrown if the plan or step was not found.</exception>
        /// <exception cref="ModellingException">Thrown if the plan is invalid and could
        /// not be built.</exception>
        public async Task<IList<IExtendedSystem>> GetValidVirtualMachinesForHostAsync(int planId, int step, int @event,
            string hostId)
        {
            _logger.LogTrace(
                $"Retrieving valid virtual machines for host system '{hostId}', prediction plan '{planId}', step '{step}', and event '{@event}'.");

            // Step and event are checked before the host ID, so a call with several bad arguments
            // reports the step or event first.
            if (step < 0) throw new ArgumentOutOfRangeException(nameof(step), "Value cannot be less than 0.");
            if (@event < 0) throw new ArgumentOutOfRangeException(nameof(@event), "Value cannot be less than 0.");
            // An empty host ID is rejected the same way as a null one, with ArgumentNullException.
            if (string.IsNullOrEmpty(hostId)) throw new ArgumentNullException(nameof(hostId));

            var plan = await _store.FindByIdAsync(planId);
            if (plan == null)
            {
                _logger.LogError($"Plan '{planId}' was not found.");
                throw new NotFoundException($"Plan '{planId}' was not found.");
            }

            // Unlike the systems list, this result is neither filtered nor paged here; the model
            // service's list is returned as it is.
            return await _modelService.BuildModelVirtualMachinesForHostAsync(plan, step, @event, hostId);
        }

        /// <summary>
        /// Retrieves a list of valid controllers given the current plan, step, and event
        /// combinations.
        /// </summary>
        /// <param name="planId">The ID of the prediction plan to retrieve the controllers for.</param>
        /// <param name="systemId">The ID of the system to retrieve the list of valid controllers for.</param>
        /// <param name="step">The step (i.e. point in time) to retrieve the controllers for.</param>
        /// <param name="event">The event to retrieve the controllers for.</param>
        /// <returns>Returns the list of available controllers.</returns>
        /// <exception cref="ModellingException">Thrown for any problems encountered
        /// during modelling.</exception>
        /// <exception cref="ArgumentNullException">Thrown if the <paramref name="systemId"/>
        /// is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the <paramref name="step"/>
        /// is less than 0.
        /// <para>-or-</para>
        /// <para>Thrown if the <paramref name="event"/> is less than 0.</para></exception>
        /// <exception cref="NotFoundException">Thrown if the plan was not found.</exception>
        public async Task<IList<ControllerProfile>> GetValidControllersForSystemAsync(int planId,
            string systemId, int step, int @event)
        {
            _logger.LogTrace(
                $"Retrieving valid controllers for prediction plan '{planId}', system '{systemId}', step '{step}', and event '{@event}'.");

            // The system ID is checked before step and event here, so it is reported first. An
            // empty ID is rejected like a null one.
            if (string.IsNullOrEmpty(systemId)) throw new ArgumentNullException(nameof(systemId));
            if (step < 0) throw new ArgumentOutOfRangeException(nameof(step), "Value cannot be less than 0.");
            if (@event < 0) throw new ArgumentOutOfRangeException(nameof(@event), "Value cannot be less than 0.");

            // The plan is loaded only after all arguments pass, so bad input never reaches the
            // store.
            var plan = await _store.FindByIdAsync(planId);
            if (plan == null)
            {
                _logger.LogError($"Plan '{planId}' was not found.");
                throw new NotFoundException($"Plan '{planId}' was not found.");
            }

            // Modelling errors from the model service pass through to the caller unchanged.
            return await _modelService.BuildControllersAsync(plan, systemId, step, @event);
        }

        /// <summary>
        /// Retrieves a list of valid disks given the current plan, step, and event
        /// combinations.
        /// </summary>
        /// <param name="planId">The ID of the prediction plan to retrieve the disks for.</param>
        /// <param name="systemId">The ID of the system to retrieve the list of valid disks for.</param>
        /// <param name="step">The step (i.e. point in time) to retrieve the disks for.</param>
        /// <param name="event">The event to retrieve the disks for.</param>
        /// <returns>Returns the list of available disks.</returns>
        /// <exception cref="ModellingException">Thrown for any problems encountered
        /// during modelling.</exception>
        /// <exception cref="ArgumentNullException">Thrown if the <paramref name="systemId"/>
        /// is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the <paramref name="step"/>
        /// is less than 0.
        /// <para>-or-</para>
        /// <para>Thrown if the <paramref name="event"/> is less than 0.</para></exception>
        /// <exception cref="NotFoundException">Thrown if the plan was not found.</exception>
        public async Task<IList<DiskProfile>> GetValidDisksForSystemAsync(int planId, string systemId, int step,
            int @event)
        {
            _logger.LogTrace(
                $"Retrieving valid disks for prediction plan '{planId}', system '{systemId}', step '{step}', and event '{@event}'.");

            // Same argument order as the controller lookup: system ID first, then step, then
            // event.
            if (string.IsNullOrEmpty(systemId)) throw new ArgumentNullException(nameof(systemId));
            if (step < 0) throw new ArgumentOutOfRangeException(nameof(step), "Value cannot be less than 0.");
            if (@event < 0) throw new ArgumentOutOfRangeException(nameof(@event), "Value cannot be less than 0.");

            var plan = await _store.FindByIdAsync(planId);
            if (plan == null)
            {
                _logger.LogError($"Plan '{planId}' was not found.");
                throw new NotFoundException($"Plan '{planId}' was not found.");
            }

            // Modelling errors from the model service pass through to the caller unchanged.
            return await _modelService.BuildDisksAsync(plan, systemId, step, @event);
        }

        /// <summary>
        /// Retrieves a list of valid workloads given the current plan, step, and event
        /// combinations.
        /// </summary>
        /// <param name="planId">The ID of the prediction plan to retrieve the workloads for.</param>
        /// <param name="systemId">The ID of the system to retrieve the set of valid workloads for.</param>
        /// <param name="step">The step (i.e. point in time) to retrieve the workloads for.</param>
        /// <param name="event">The event to retrieve the workloads for.</param>
        /// <returns>Returns the set of available workloads.</returns>
        /// <exception cref="ModellingException">Thrown for any problems encountered
        /// during modelling.</exception>
        /// <exception cref="ArgumentNullException">Thrown if the <paramref name="systemId"/>
        /// is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the <paramref name="step"/>
        /// is less than 0.
        /// <para>-or-</para>
        /// <para>Thrown if the <paramref name="event"/> is less than 0.</para></exception>
        /// <exception cref="NotFoundException">Thrown if the plan was not found.</exception>
        public async Task<WorkloadSet> GetValidWorkloadsForSystemAsync(int planId, string systemId,
            int step, int @event)
        {
            _logger.LogTrace(
                $"Retrieving valid workloads for prediction plan '{planId}', system '{systemId}', step '{step}', and event '{@event}'.");

            // Same argument order as the controller lookup: system ID first, then step, then
            // event.
            if (string.IsNullOrEmpty(systemId)) throw new ArgumentNullException(nameof(systemId));
            if (step < 0) throw new ArgumentOutOfRangeException(nameof(step), "Value cannot be less than 0.");
            if (@event < 0) throw new ArgumentOutOfRangeException(nameof(@event), "Value cannot be less than 0.");

            var plan = await _store.FindByIdAsync(planId);
            if (plan == null)
            {
                _logger.LogError($"Plan '{planId}' was not found.");
                throw new NotFoundException($"Plan '{planId}' was not found.");
            }

            // The workload set is returned as the model service builds it, with no filtering or
            // paging here.
            return await _modelService.BuildWorkloadsAsync(plan, systemId, step, @event);
        }
    }
}
