/*
 * Int-keyed controller entry in a system profile, with a name, a server count and an optional
 * controller definition key. Its definition object and discovered vendor and product are unmapped.
 * The discovered type is stored as text through SerializedDiscoveredType, using the serializer
 * fixed at construction.
 */
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Core.Attributes;
using Core.EntityFramework.Entities;
using Core.Serialization;

namespace Predictor.EntityFramework.Entities.Profile
{
    public class SystemControllerProfile : GenericEntity<int>
    {
        private readonly ISerializer _serializer;

        public SystemControllerProfile() : this(null)
        {
        }

        /// <summary>
        /// Falls back to the JSON serializer when given null, which the parameterless constructor
        /// always passes.
        /// </summary>
        public SystemControllerProfile(ISerializer serializer)
        {
            _serializer = serializer ?? new Core.Serialization.JsonSerializer();
        }

        public string Name { get; set; }

        public long? ControllerDefinitionId { get; set; }
        public virtual ControllerDefinitionKey ControllerDefinitionKey { get; set; }

        /// <summary>
        /// Unmapped: only ControllerDefinitionId and its key are stored for this link.
        /// </summary>
        [NotMapped]
        public virtual BaseControllerDefinition ControllerDefinition { get; set; }

        public int SystemProfileId { get; set; }
        public virtual SystemProfile SystemProfile { get; set; }

        public int Servers { get; set; }

        [NotMapped]
        public ControllerDiscoveredType DiscoveredType { get; set; }

        /// <summary>
        /// Writing replaces DiscoveredType with a new object, parsing fractional numbers as
        /// decimals.
        /// </summary>
        [JsonIgnore]
        public string SerializedDiscoveredType
        {
            get => _serializer.Serialize(DiscoveredType);
            set => DiscoveredType = _serializer.Deserialize<ControllerDiscoveredType>(value,
                new JsonSerializerSettings {FloatParseHandling = FloatParseHandling.Decimal});
        }
    }
}
