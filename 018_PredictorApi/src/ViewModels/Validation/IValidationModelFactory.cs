using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Core.Filtering;
using Core.Paging;
using Hal;
using Predictor.Models.Profile;
using Shared.Api.Controllers.Query;
using Shared.Models;

namespace Predictor.Api.ViewModels.Validation
{
    /// <summary>
    /// Factory of validation view models.
    /// </summary>
    public interface IValidationModelFactory
    {
        /// <summary>
        /// Parses the specified system parameters.
        /// </summary>
        /// <param name="parameters">Controller query parameters.</param>
        /// <returns>System constraints.</returns>
        FilteringConstraints<IExtendedSystem> Parse(PagedValidationParameters parameters);

        /// <summary>
        /// Creates a paged rest collection from the specified systems, plan id, and query parameters.
        /// </summary>
        /// <param name="systems">Systems to map to the view models.</param>
        /// <param name="planId">Plan id</param>
        /// <param name="parameters">Query parameters.</param>
        /// <returns>Paged resource collection.</returns>
        IPagedResource Create(IPagedList<IExtendedSystem> systems, int planId, PagedValidationParameters parameters);
        /// <summary>
        /// Creates a rest collection from the specified systems, plan id, host id, and query parameters.
        /// </summary>
        /// <param name="systems">Systems to map to the view models.</param>
        /// <param name="planId">Plan id</param>
        /// <param name="hostId">Host id, which identifies the host system in the event further processing by event-based validations is necessary.</param>
        /// <param name="parameters">Query parameters.</param>
        /// <returns>Rest collection.</returns>
        IResourceCollection Create(IList<IExtendedSystem> systems, int planId, string hostId, ValidationParameters parameters);
        /// <summary>
        /// Create a a list of invalid model error variety view models out of a list of validation results.
        /// </summary>
        /// <param name="results">Validation errors to convert.</param>
        /// <returns>ICollection of invalid model error variety view models.</returns>
        IList<IInvalidModelErrorViewModel> Create(IEnumerable<ValidationResult> results);
        /// <summary>
        /// Creates a rest collection from the specified controller profiles, plan id, system id, and query parameters.
        /// </summary>
        /// <param name="controllers">Controller profiles to map to the view models.</param>
        /// <param name="planId">Plan id</param>
        /// <param name="systemId">System id from which to getter controllers.</param>
        /// <param name="parameters">Query parameters.</param>
        /// <returns>Rest collection.</returns>
        IResourceCollection Create(IList<ControllerProfile> controllers, int planId, string systemId, ValidationParameters parameters);
        /// <summary>
        /// Creates a rest collection from the specified disk profiles, plan id, system id, and query parameters.
        /// </summary>
        /// <param name="disks">Disk profiles to map to the view models.</param>
        /// <param name="planId">Plan id</param>
        /// <param name="systemId">System id from which to getter disks.</param>
        /// <param name="parameters">Query parameters.</param>
        /// <returns>Rest collection.</returns>
        IResourceCollection Create(IList<DiskProfile> disks, int planId, string systemId, ValidationParameters parameters);
        /// <summary>
        /// Creates a rest collection from the specified workloadSet, plan id, and query parameters.
        /// </summary>
        /// <param name="workloadSet">Workload Set to map to the view models.</param>
        /// <param name="planId">Plan id</param>
        /// <param name="systemId">Id of the system</param>
        /// <param name="parameters">Query parameters.</param>
        /// <returns>Rest collection.</returns>
        IResourceCollection Create(WorkloadSet workloadSet, int planId, string systemId, ValidationParameters parameters);
    }
}
