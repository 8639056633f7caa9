/*
 * Declares asynchronous reads of IO results scoped to a job id and a system id: all of them, a
 * query-shaped subset, one by name, or a count.
 */
using Predictor.Models.Results;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.Stores
{
    public interface IIoResultStore
    {
        Task<IList<IoResult>> GetAllForSystemAsync(int jobId, string systemId,
            CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// The optional query expression maps an IQueryable of IoResult to another IQueryable, so
        /// callers can add filtering, ordering or skip and take.
        /// </summary>
        Task<IList<IoResult>> FindForSystemAsync(int jobId, string systemId, Expression<System.Func<IQueryable<IoResult>, IQueryable<IoResult>>> query = null,
            CancellationToken cancellationToken = default(CancellationToken));
        Task<IoResult> FindByNameForSystemAsync(int jobId, string systemId, string ioName, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// This returns a long count for the same job and system scope as the reads above.
        /// </summary>
        Task<long> CountForSystemAsync(int jobId, string systemId, CancellationToken cancellationToken = default(CancellationToken));
    }
}
