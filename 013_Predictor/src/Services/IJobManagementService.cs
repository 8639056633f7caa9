/*
 * Starts jobs by name or by job type. Each start yields an integer id, which is used to cancel the
 * job, query its status or delete it.
 */
using System.Threading.Tasks;
using Core;
using Hangfire.Monitoring.Api.Models;
using Predictor.Models;

namespace Predictor.Services {
    public interface IJobManagementService {
        Task<int> StartAsync(string jobName);
        Task<int> StartAsync<T>() where T : IJob;

        Task<Result> CancelAsync(int jobId);

        Task<JobStatus> GetStatusByIdAsync(int jobId);

        Task<Result> DeleteByIdAsync(int jobId);
    }
}
