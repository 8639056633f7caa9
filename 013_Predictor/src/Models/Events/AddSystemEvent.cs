/*
 * Defines the shared request shape for adding a system, which the cloud and physical events extend
 * and validate. Its event type is always AddSystem.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Predictor.Models.Hardware;

namespace Predictor.Models.Events
{
    public abstract class AddSystemEvent : PredictionEvent, ISystemEvent
    {
        public override EventType Type => EventType.AddSystem;

        [Required]
        public PredictionEventSystem System { get; set; }

        [JsonProperty("SystemType")]
        [Required]
        public PlatformType Platform { get; set; }

        [Required]
        public DiskDefinition Disk { get; set; }

        /// <summary>
        /// This is serialized as NumDisks, and the derived validators build one named disk profile
        /// per unit.
        /// </summary>
        [JsonProperty("NumDisks")]
        [Range(1, 4096)]
        public int DiskCount { get; set; }

        /// <summary>
        /// AutoSize is kept out of JSON here, and derived types may override it with their own
        /// rules.
        /// </summary>
        [JsonIgnore]
        public virtual bool AutoSize { get; set; }
    }
}
