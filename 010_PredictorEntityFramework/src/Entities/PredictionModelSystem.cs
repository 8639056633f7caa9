/*
 * Links a prediction model to a system key by their ids and carries a list of workload attributes.
 * The attributes are unmapped and travel as text through SerializedWorkloadAttributes. That
 * property is excluded from JSON output and carries the Ignore attribute.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Core.Attributes;
using Core.Serialization;

namespace Predictor.EntityFramework.Entities
{
    public class PredictionModelSystem
    {
        private readonly ISerializer _serializer;

        public PredictionModelSystem() : this(null)
        {
        }

        /// <summary>
        /// A null serializer falls back to the JSON serializer, so the text property always has one
        /// to call.
        /// </summary>
        public PredictionModelSystem(ISerializer serializer)
        {
            _serializer = serializer;
            _serializer = serializer ?? new Core.Serialization.JsonSerializer();
        }

        public long KeyId { get; set; }
        public virtual PredictionSystemKey Key { get; set; }

        public int PredictionModelId { get; set; }
        public virtual PredictionModel Model { get; set; }

        [NotMapped]
        public ICollection<WorkloadAttribute> WorkloadAttributes { get; set; }

        /// <summary>
        /// Reading serializes WorkloadAttributes; writing replaces the whole list, parsing
        /// fractional numbers as decimals.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public string SerializedWorkloadAttributes
        {
            get => _serializer.Serialize(WorkloadAttributes);
            set => WorkloadAttributes = _serializer.Deserialize<List<WorkloadAttribute>>(value,
                new JsonSerializerSettings {FloatParseHandling = FloatParseHandling.Decimal});
        }
    }
}
