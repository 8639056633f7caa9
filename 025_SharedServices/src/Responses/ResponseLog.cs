/*
 * Errors are read from JSON "Error"; HasErrors, not serialized, is true only when that list is
 * non-null and non-empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Shared.Services.Responses
{
    public class ResponseLog
    {
        [JsonIgnore]
        public bool HasErrors => this.Errors?.Count > 0;

        [JsonProperty("Error")]
        public ICollection<string> Errors { get; set; } = new List<string>();
    }
}
