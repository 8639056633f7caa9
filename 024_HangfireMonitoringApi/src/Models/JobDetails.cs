/*
 * Wraps Hangfire's JobDetailsDto with the job id and derived read-only fields. The copy
 * constructor takes history, timestamps, job and properties, and marks every copied date as UTC.
 * Status and Reason read the newest history entry by CreatedAt, and IsRunning compares Status with
 * Hangfire's processing state name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hangfire.Common;
using Hangfire.Storage.Monitoring;
using Hangfire.States;

namespace Hangfire.Monitoring.Api.Models
{
    public class JobDetails : JobDetailsDto
    {
        public string Id { get; set; }

        public JobDetails()
        {

        }

        public JobDetails(string id, JobDetailsDto copyFrom)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));

            Id = id;

            if (copyFrom.History != null)
            {
                // The list is new, but its entries are the same objects, so the UTC marking below
                // also changes the source's entries.
                History = new List<StateHistoryDto>(copyFrom.History);

                foreach (var item in History)
                {
                    // SpecifyKind only relabels the kind; the clock value stays as stored.
                    item.CreatedAt = DateTime.SpecifyKind(item.CreatedAt, DateTimeKind.Utc);
                }
            }
            
            if (copyFrom.CreatedAt.HasValue)
            {
                CreatedAt = DateTime.SpecifyKind(copyFrom.CreatedAt.Value, DateTimeKind.Utc);
            }

            if (copyFrom.ExpireAt.HasValue)
            {
                ExpireAt = DateTime.SpecifyKind(copyFrom.ExpireAt.Value, DateTimeKind.Utc);
            }

            Job = copyFrom.Job;

            
            if (copyFrom.Properties != null)
            {
                Properties = new Dictionary<string, string>(copyFrom.Properties);
            }
        }

        /// <summary>
        /// With no history the status is "Created". For example, entries Enqueued at 10:00 and
        /// Processing at 10:01 give "Processing".
        /// </summary>
        public string Status => History?.OrderByDescending(x => x.CreatedAt).FirstOrDefault()?.StateName ?? "Created";

        public string Reason
        {
            get
            {
                var reason = History?.OrderByDescending(x => x.CreatedAt).FirstOrDefault();
                // An ExceptionMessage in the newest state's data takes precedence over that
                // state's Reason. With no history the result is null.
                return reason?.Data != null && reason.Data.ContainsKey("ExceptionMessage") ? reason.Data["ExceptionMessage"] : reason?.Reason;
            }
        }

        public bool IsRunning => Status == ProcessingState.StateName;
    }
}
