/*
 * Base of every advice kind. Subclasses fix the code, the status is written as IssueStatus,
 * ProblemStep starts at 1, and the AdviceJsonConverter attribute assigns the JSON converter.
 */
using Predictor.Serialization;
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    [JsonConverter(typeof(AdviceJsonConverter))]
    public abstract class BaseAdvice
    {
        public abstract AdviceCode Code { get; }

        [JsonProperty("IssueStatus")]
        public IssueStatus Status { get; set; }

        public int ProblemStep { get; set; } = 1;
    }
}
