/*
 * A state history entry extended with the status lines logged during a processing run. FindById
 * puts one of these in place of each Processing entry.
 */
using System;
using System.Collections.Generic;
using Hangfire.Storage.Monitoring;


namespace Hangfire.Monitoring.Api.Models
{
    public class ProcessingStateHistoryDto : StateHistoryDto
    {
        public ProcessingStateHistoryDto()
        {

        }

        public ProcessingStateHistoryDto(StateHistoryDto copyFrom)
        {
            if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));

            StateName = copyFrom.StateName;
            Reason = copyFrom.Reason;
            // Data gets its own dictionary, so later edits do not reach the source entry; null
            // stays null.
            Data = copyFrom.Data == null ? null : new Dictionary<string, string>(copyFrom.Data);
            CreatedAt = copyFrom.CreatedAt;
        }

        public IList<JobProcessingStatus> ProcessingHistory { get; set; } = new List<JobProcessingStatus>();
    }
}
