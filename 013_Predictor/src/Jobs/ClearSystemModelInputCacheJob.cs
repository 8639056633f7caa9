/*
 * Runs the system service's input-cache clear as a Hangfire job, logging the outcome. A failed
 * result is logged and then raised through ThrowOnFailure.
 */
using System;
using System.Threading.Tasks;
using Core.Extensions;
using Hangfire;
using Hangfire.Console;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Server;
using Predictor.Services;

namespace Predictor.Jobs
{
    /// <summary>
    /// Hangfire's DisableConcurrentExecution waits up to 600 seconds for a lock, so two runs of
    /// this job do not execute at the same time.
    /// </summary>
    [DisableConcurrentExecution(600)]
    public class ClearSystemModelInputCacheJob : IJob
    {
        private readonly ISystemService _service;

        public ClearSystemModelInputCacheJob(ISystemService service)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        public async Task ExecuteAsync(PerformContext context)
        {
            if (context is null) throw new ArgumentNullException(nameof(context));
            context.CancellationToken.ThrowIfCancellationRequested();

            var result = await _service.ClearSystemModelInputCacheAsync();
            if (result.Succeeded == false)
            {
                context.WriteLine($"Failed to clear system model input cache.");
                result.ThrowOnFailure();
            }

            context.WriteLine($"Successfully removed {result} entries from system model input cache.");
        }

        public string Name => "ClearSystemModelInputCache";
    }
}
