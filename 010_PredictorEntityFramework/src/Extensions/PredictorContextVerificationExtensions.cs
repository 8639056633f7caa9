/*
 * Guards for lookups by job. Each VerifyAsync throws NotFoundException when no prediction carries
 * the job, or none lists the given system, and returns normally otherwise.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Core.Exceptions;

namespace Predictor.EntityFramework.Extensions
{
    internal static class PredictorContextVerificationExtensions
    {
        public static async Task VerifyAsync(this PredictorContext context, int jobId)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // AllAsync is also true on an empty set, so a table with no predictions reports the
            // job as missing.
            if (await context.Predictions.AllAsync(x => x.JobId != jobId))
            {
                throw new NotFoundException($"Job '{jobId}' was not found.");
            }
        }

        public static async Task VerifyAsync(this PredictorContext context, int jobId, string systemId)
        {
            // An empty id also raises ArgumentNullException; the context is checked inside the
            // first overload.
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            await context.VerifyAsync(jobId);

            // Passes when any prediction of the job lists the system in its result.
            if (await context.Predictions.Where(x => x.JobId == jobId).AllAsync(x => x.Result.Systems.All(s => s.SystemId != systemId)))
            {
                throw new NotFoundException($"System '{systemId}' for job '{jobId}' was not found.");
            }
        }
    }
}
