/*
 * Represents a saved plan as an entity with an integer id, a name, a description, audit fields, a
 * status and linked jobs. Its steps, systems, baseline systems and events are not mapped; each is
 * stored through a Serialized string property that converts through the ISerializer on every get
 * and set. Reading one of these strings creates a new object and replaces the matching property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Core.Attributes;
using Core.EntityFramework.Entities;
using Core.Serialization;
using Predictor.EntityFramework.Entities.Plan.Events;
using Predictor.Models.Plan;
using Newtonsoft.Json;

namespace Predictor.EntityFramework.Entities.Plan
{
    public class PredictionPlan : GenericEntity<int>
    {
        private readonly ISerializer _serializer;
        /// <summary>
        /// The parameterless constructor passes null, which selects the default Core
        /// JsonSerializer.
        /// </summary>
        public PredictionPlan() : this(null)
        {
                
        }
        /// <summary>
        /// Both timestamps start at the UTC time the object is created.
        /// </summary>
        public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
        public DateTimeOffset ModifiedAt { get; set; } = DateTimeOffset.UtcNow;
        /// <summary>
        /// Starts as an empty list, so jobs can be added to a new plan at once.
        /// </summary>
        public virtual ICollection<PredictionPlanJob> Jobs { get; set; } =  new List<PredictionPlanJob>();
        public PredictionPlan(ISerializer serializer)
        {
            _serializer = serializer ?? new Core.Serialization.JsonSerializer();
        }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public StatusType Status { get; set; }
        
        [Newtonsoft.Json.JsonIgnore]
        public string SerializedSteps
        {
            get => _serializer.Serialize(Steps);
            // Read without the decimal float settings used by the three other Serialized
            // properties.
            set => Steps = _serializer.Deserialize<PlanStep>(value);
        }

        [Newtonsoft.Json.JsonIgnore]
        [IgnoreAttribute]
        public string SerializedSystems
        {
            get => _serializer.Serialize(Systems);
            // FloatParseHandling.Decimal makes untyped floating-point values read from the stored
            // text come back as decimal rather than double.
            set => Systems = _serializer.Deserialize<List<PlanSystem>>(value, new JsonSerializerSettings() { FloatParseHandling = FloatParseHandling.Decimal });
        }
        [NotMapped]
        public ICollection<PlanSystem> Systems { get; set; }
        
        [Newtonsoft.Json.JsonIgnore]
        [IgnoreAttribute]
        public string SerializedBaselineSystems
        {
            get => _serializer.Serialize(BaselineSystems);
            set => BaselineSystems = _serializer.Deserialize<List<PlanBaseSystem>>(value, new JsonSerializerSettings() { FloatParseHandling = FloatParseHandling.Decimal });
        }
        [NotMapped]
        public ICollection<PlanBaseSystem> BaselineSystems { get; set; }
        [NotMapped]
        public PlanStep Steps { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        [IgnoreAttribute]
        public string SerializedEvents
        {
            get => _serializer.Serialize(Events);
            // Deserializes into a list typed by the IPlanEvent interface, with the same decimal
            // float handling as the system lists.
            set => Events = _serializer.Deserialize<List<IPlanEvent>>(value, new JsonSerializerSettings() { FloatParseHandling = FloatParseHandling.Decimal });
        }
        [NotMapped]
        public ICollection<IPlanEvent> Events { get; set; }
    }
}
