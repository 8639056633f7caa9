/*
 * Declares an asynchronous read that returns one CpuResult, not a list, for a job id and system
 * id.
 */
using Predictor.Models.Results;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.Stores
{
    public interface ICpuResultStore
    {
        Task<CpuResult> GetAllForSystemAsync(int jobId, string systemId, CancellationToken cancellationToken = default(CancellationToken));
    }
}
