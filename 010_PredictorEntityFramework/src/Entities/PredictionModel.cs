/*
 * Int-keyed prediction model with its systems, a step label and steps. Steps is unmapped and is
 * stored as text through SerializedSteps. That property uses the serializer given to the
 * constructor or, by default, the JSON serializer.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Core.EntityFramework.Entities;
using Core.Serialization;

namespace Predictor.EntityFramework.Entities
{
    public class PredictionModel : GenericEntity<int>
    {
        private readonly ISerializer _serializer;

        public PredictionModel() : this(null)
        {
        }

        public PredictionModel(ISerializer serializer)
        {
            _serializer = serializer ?? new Core.Serialization.JsonSerializer();
        }

        public virtual ICollection<PredictionModelSystem> Systems { get; set; }

        [NotMapped]
        public ICollection<PredictionStep> Steps { get; set; }

        /// <summary>
        /// Each read serializes the current Steps afresh; each write replaces Steps with a new
        /// list, reading floating numbers as decimals.
        /// </summary>
        [JsonIgnore]
        public string SerializedSteps
        {
            get => _serializer.Serialize(Steps);
            set => Steps = _serializer.Deserialize<List<PredictionStep>>(value, new JsonSerializerSettings
                {FloatParseHandling = FloatParseHandling.Decimal});
        }

        public string StepLabel { get; set; }

        public int PredictionId { get; set; }
    }
}
