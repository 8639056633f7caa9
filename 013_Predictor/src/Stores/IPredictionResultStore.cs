/*
 * Extends a generic store of prediction results keyed by int with job-scoped reads. These cover a
 * result by job id, the groups and metrics for a system within a job, and the notes for a job.
 */
using Core.Stores;
using Predictor.Models;
using Predictor.Models.Results;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Linq;

namespace Predictor.Stores
{
    public interface IPredictionResultStore :
        IGenericStore<int, PredictionResult>
    {
        Task<PredictionResult> FindByJobIdAsync(int jobId, CancellationToken cancellationToken = default(CancellationToken));
        Task<IList<Group>> FindGroupsBySystemAsync(int jobId, string systemId, CancellationToken cancellationToken = default(CancellationToken));
        Task<Group> FindGroupByNameAsync(int jobId, string systemId, string name, CancellationToken cancellationToken = default(CancellationToken));
        Task<IList<Metric>> GetAllMetricsForGroupAsync(int jobId, string systemId, string groupName, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Notes take an optional IQueryable-to-IQueryable expression, so filtering and sorting can
        /// be composed by the caller.
        /// </summary>
        Task<IList<Note>> FindNotesByJobIdAsync(int jobId, Expression<System.Func<IQueryable<Note>, IQueryable<Note>>> query = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
