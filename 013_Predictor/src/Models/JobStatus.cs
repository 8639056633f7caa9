/*
 * Extends the Hangfire monitoring job details with a prediction job result, and can be built by
 * copying an existing details object.
 */
using System;
using System.Collections.Generic;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Storage.Monitoring;

namespace Predictor.Models
{
    public class JobStatus : JobDetails
    {
        public JobStatus()
        {
        }

        public JobStatus(JobDetails copyFrom) : this()
        {
            _ = copyFrom ?? throw new ArgumentNullException(nameof(copyFrom));

            Id = copyFrom.Id;

            if (copyFrom.History != null)
            {
                // History and Properties are copied into new collections, so adding or removing
                // entries here does not change the source's collections; a null source collection
                // leaves this property at its default.
                History = new List<StateHistoryDto>(copyFrom.History);
            }

            CreatedAt = copyFrom.CreatedAt;

            ExpireAt = copyFrom.ExpireAt;

            Job = copyFrom.Job;

            if (copyFrom.Properties != null)
            {
                Properties = new Dictionary<string, string>(copyFrom.Properties);
            }
        }

        public IJobResult Result { get; set; }
    }
}
