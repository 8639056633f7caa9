/*
 * Cloud system profile that adds an instance profile, written to JSON as Instance.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Profile
{
    public class CloudSystemProfile : SystemProfile
    {
        [JsonProperty("Instance")]
        public InstanceProfile Instance { get; set; }
    }
}
