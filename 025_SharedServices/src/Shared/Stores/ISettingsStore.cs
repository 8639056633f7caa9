using Core;
using Core.Stores;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Stores;

/// <summary>
/// Keeps a run time per job name; a null from GetJobRuntimeAsync means none was saved, so callers
/// need a first-run fallback.
/// </summary>
public interface ISettingsStore : IBaseStore
{
    /// <summary>
    /// Save job runtime.
    /// </summary>
    /// <param name="jobName">Job Name.</param>
    /// <param name="runTime">Time when Job was run.</param>
    /// <param name="token">Passed CancellationToken</param>
    Task<Result> SaveJobRuntimeAsync(string jobName, DateTimeOffset runTime, CancellationToken token = default);

    /// <summary>
    /// Get job runtime.
    /// </summary>
    /// <param name="jobName">Job name.</param>
    /// <param name="token">Passed CancellationToken</param>
    /// <returns>Time when job was run; null, if no such job exists.</returns>
    Task<DateTimeOffset?> GetJobRuntimeAsync(string jobName, CancellationToken token = default);
}
