/*
 * Sync response whose JSON "service-node" names the node, Secondary unless set.
 */
using Newtonsoft.Json;
using Shared.Models;

namespace Shared.Services.Responses
{
    public class AnalyticSyncResponse : AnalyticResponse
    {
        [JsonProperty("service-node")]
        public ServiceNode ServiceNode { get; set; } = ServiceNode.Secondary;
    }
}
