/*
 * Declares asynchronous reads of workload results for a job id and system id. Workloads can be
 * read in full, as risk results, or by name. Within one workload step, the store returns
 * resources, IO breakdowns, CPU breakdowns and a resource count.
 */
using Predictor.Models.Results;
using Predictor.Models.Results.Workload;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.Stores
{
    public interface IWorkloadResultStore
    {
        /// <summary>
        /// Risk results and full results are separate members, and both return lists of
        /// WorkloadResult.
        /// </summary>
        Task<IList<WorkloadResult>> GetAllRiskForSystemAsync(int jobId, string systemId,
            CancellationToken cancellationToken = default);
        Task<IList<WorkloadResult>> GetAllForSystemAsync(int jobId, string systemId,
            CancellationToken cancellationToken = default);

        Task<WorkloadResult> FindByNameForSystemAsync(int jobId, string systemId, string workloadName,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// A step is addressed by job id, system id, workload name and step number. The optional
        /// query expression lets callers compose filtering, ordering or skip and take over the
        /// resources.
        /// </summary>
        Task<IList<Resource>> FindResourcesForStepAsync(int jobId, string systemId, string workloadName,
            int stepNumber,
            Expression<System.Func<IQueryable<Resource>, IQueryable<Resource>>> query = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// IO and CPU breakdowns take the same four-part step address but no query parameter.
        /// </summary>
        Task<IList<IoBreakdown>> GetAllIoBreakdownsForStepAsync(int jobId, string systemId, string workloadName, int stepNumber,
            CancellationToken cancellationToken = default);

        Task<IList<CpuBreakdown>> GetAllCpuBreakdownsForStepAsync(int jobId, string systemId, string workloadName, int stepNumber,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// This returns a long count for the same step address as FindResourcesForStepAsync.
        /// </summary>
        Task<long> ResourcesCountForStepAsync(int jobId, string systemId, string workloadName, int stepNumber,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
