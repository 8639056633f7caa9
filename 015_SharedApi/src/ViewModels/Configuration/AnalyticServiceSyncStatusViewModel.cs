using Core.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Shared.Api.ViewModels.Configuration
{
    /// <summary>
    /// Describes Analytic Service host state.
    /// </summary>
    public class AnalyticServiceSyncStatusViewModel
    {
        /// <summary>
        /// Create time of analytic service status.
        /// </summary>
        [JsonConverter(typeof(EpochTimeConverter))]
        public DateTimeOffset? CreatedTime { get; set; }

        /// <summary>
        /// Update time of analytic service status.
        /// </summary>
        [JsonConverter(typeof(EpochTimeConverter))]
        public DateTimeOffset? UpdateTime { get; set; }

        /// <summary>
        /// Analytic service side last sending status time.
        /// </summary>
        [JsonConverter(typeof(EpochTimeConverter))]
        public DateTimeOffset? LastHeartBeatTime { get; set; }

        /// <summary>
        /// Is host ready for updates processing.
        /// </summary>
        public bool IsReadyForUpdates { get; set; }

        /// <summary>
        /// List of temporary disconnected queues.
        /// </summary>
        public ICollection<string> DisabledQueues { get; set; } = new List<string>();

        /// <summary>
        /// List of temporary disconnected topics.
        /// </summary>
        public ICollection<string> DisabledTopics { get; set; } = new List<string>();
    }
}
