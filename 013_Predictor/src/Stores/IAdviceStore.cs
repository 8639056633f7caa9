/*
 * Declares an asynchronous read of all system results for one job id.
 */
using Predictor.Models.Results;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.Stores
{
    public interface IAdviceStore
    {
        Task<IList<SystemResult>> FindByJobIdAsync(int jobId, CancellationToken cancellationToken = default(CancellationToken));
    }
}
