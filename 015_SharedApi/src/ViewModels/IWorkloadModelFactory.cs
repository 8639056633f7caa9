using ISortParameters = Core.Api.Controllers.Query.ISortParameters;
using Shared.Api.Controllers.Query;
using Shared.Services.Constraints;
using Shared.Services;
using Hal;
using System.Collections.Generic;
using Shared.Models;

namespace Shared.Api.ViewModels
{
    /// <summary>
    /// Registered as scoped in AddSharedApi. In the workload controllers, Parse is called only
    /// after model validation has passed, and the list Create may receive sets whose Workloads was
    /// cleared to null.
    /// </summary>
    public interface IWorkloadModelFactory
    {
        /// <summary>
        /// Create a collection of <see cref="WorkloadSetViewModel"/> from an <paramref name="workloadSets"/>.
        /// </summary>
        /// <param name="workloadSets">The <see cref="WorkloadSet">WorkloadSets</see> to convert.</param>
        /// <param name="systemId">The system id.</param>
        /// <param name="parameters">The query string parameters.</param>
        /// <returns>The <see cref="WorkloadSetViewModel"/>.</returns>
        ResourceCollection<WorkloadSetViewModel> Create(IEnumerable<Models.WorkloadSet> workloadSets, string systemId, WorkloadSetListParameters parameters);

        /// <summary>
        /// Create a <see cref="WorkloadSetViewModel"/> from an <paramref name="workloadSet"/>.
        /// </summary>
        /// <param name="workloadSet">The <see cref="WorkloadSet"/> to convert.</param>
        /// <param name="systemId">The system id.</param>
        /// <param name="parameters">The query string parameters.</param>
        /// <returns>The <see cref="WorkloadSetViewModel"/>.</returns>
        WorkloadSetViewModel Create(WorkloadSet workloadSet, string systemId, WorkloadSetParameters parameters);

        /// <summary>
        /// Takes the general ITimeIntervalParameters, so either controller can pass its own
        /// parameter type.
        /// </summary>
        WorkloadViewModel Create(Workload workload, string systemId, string workloadSetName, ITimeIntervalParameters parameters);

        /// <summary>
        /// Create a collection of <see cref="WorkloadViewModel"/> from an <paramref name="workloads"/>
        /// </summary>
        /// <param name="workloads">The <see cref="Workload">Workloads</see> to convert.</param>
        /// <param name="systemId">The system id.</param>
        /// <param name="parameters">The query string parameters.</param>
        /// <returns>The <see cref="WorkloadViewModel"/>.</returns>
        ResourceCollection<WorkloadViewModel> Create(IEnumerable<Workload> workloads, string systemId, string workloadSetName, ITimeIntervalParameters parameters);

        /// <summary>
        /// Parse the general <paramref name="parameters"/>.
        /// </summary>
        /// <param name="parameters">The query parameter values.</param>
        /// <returns>The <see cref="IInterval"/> use for querying.</returns>
        IInterval Parse(ITimeIntervalParameters parameters);
    }
}
