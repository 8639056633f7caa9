/*
 * A lightweight system reference holding an Id and a Name. The copy constructor takes only those
 * two values from any ISystem and throws on null. Id is serialized under the JSON name Guid, while
 * Type, Platform and Host are left out of JSON.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Shared.Models;

namespace Predictor.Models.Events
{
    public class PredictionEventSystem : ISystem
    {
        public PredictionEventSystem()
        {
        }

        public PredictionEventSystem(ISystem system)
        {
            if (system == null)
                throw new ArgumentNullException(nameof(system));

            Id = system.Id;
            Name = system.Name;
        }

        [Required]
        [JsonProperty("Guid")]
        public string Id { get; set; }

        public string Name { get; set; }

        [JsonIgnore]
        public Shared.Models.SystemType Type { get; set; }

        [JsonIgnore]
        public string Platform { get; set; }

        [JsonIgnore]
        public string Host { get; set; }
    }
}
