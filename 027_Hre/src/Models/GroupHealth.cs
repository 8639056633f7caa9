/*
 * Adds counts of at-risk, unhealthy, in-group and analyzed systems to a group name, plus an
 * optional time. JSON attributes map each count to a differently named key.
 */
namespace Hre.Models
{
    using System;
    using Newtonsoft.Json;

    public class GroupHealth : Group
    {
        [JsonProperty("CountAtRisk")]
        public long RiskCount { get; set; }
        [JsonProperty("CountUnHealthy")]
        public long UnhealthyCount { get; set; }
        [JsonProperty("SystemsInGroup")]
        public long SystemCount { get; set; }
        [JsonProperty("SystemsAnalyzed")]
        public long AnalyzedCount { get; set; }
        public DateTimeOffset? Time { get; set; }
    }
}
