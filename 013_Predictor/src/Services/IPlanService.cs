/*
 * Declares asynchronous operations on prediction plans: listing, filtered and sorted search,
 * lookup by int id, and create, update, delete and validate, each write returning a Result. A
 * second group of members takes a plan id together with a step number and an event number and
 * returns the systems, controllers, disks, workloads or virtual machines valid at that point in
 * the plan.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Core;
using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Predictor.Models.Plan;
using Predictor.Models.Profile;
using Shared.Models;

namespace Predictor.Services
{
    public interface IPlanService
    {
        Task<IList<PredictionPlan>> GetAllPlansAsync();
        /// <summary>
        /// Both constraint parameters default to null, so a caller may pass neither, either or
        /// both.
        /// </summary>
        Task<IList<PredictionPlan>> FindAsync(FilteringConstraints<PredictionPlan> filtering = null, 
            SortingConstraints sorting = null);
        Task<PredictionPlan> FindPlanByIdAsync(int id);
        Task<Result> CreatePlanAsync(PredictionPlan plan);
        Task<Result> DeletePlanByIdAsync(int id);
        Task<Result> UpdatePlanAsync(PredictionPlan plan);
        Task<Result> ValidateAsync(int id);
        /// <summary>
        /// The @ prefix lets the C# keyword event be used as a parameter name. Of the step and
        /// event queries, only this one returns a paged list and takes its own optional filtering
        /// and paging constraints.
        /// </summary>
        Task<IPagedList<IExtendedSystem>> GetValidSystemsAsync(int planId, int step, int @event, 
            FilteringConstraints<IExtendedSystem> filter = null,
            PagingConstraints pagingConstraints = null);
        Task<IList<ControllerProfile>> GetValidControllersForSystemAsync(int planId, string systemId, int step, int @event);
        Task<IList<DiskProfile>> GetValidDisksForSystemAsync(int planId, string systemId, int step, int @event);
        Task<WorkloadSet> GetValidWorkloadsForSystemAsync(int planId, string systemId, int step, int @event);
        /// <summary>
        /// The host is given as a string id and comes last, after the step and event numbers.
        /// </summary>
        Task<IList<IExtendedSystem>> GetValidVirtualMachinesForHostAsync(int planId, int step, int @event, string hostId);
    }
}
