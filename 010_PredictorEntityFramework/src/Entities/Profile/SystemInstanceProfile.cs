/*
 * Int-keyed instance entry of a system profile, with an optional instance definition key. The
 * definition object and the discovered name and type are unmapped. The discovered type is kept as
 * text through SerializedDiscoveredType, using the serializer fixed at construction.
 */
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Predictor.EntityFramework.Entities.Plan;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Core.EntityFramework.Entities;
using Core.Serialization;

namespace Predictor.EntityFramework.Entities.Profile
{
    public class SystemInstanceProfile : GenericEntity<int>
    {
        private readonly ISerializer _serializer;

        public SystemInstanceProfile() : this(null)
        {
        }

        /// <summary>
        /// When no serializer is given, as from the parameterless constructor, the JSON serializer
        /// is used.
        /// </summary>
        public SystemInstanceProfile(ISerializer serializer)
        {
            _serializer = serializer ?? new Core.Serialization.JsonSerializer();
        }

        public long? InstanceDefinitionId { get; set; }
        public virtual InstanceDefinitionKey InstanceDefinitionKey { get; set; }

        /// <summary>
        /// Not mapped; InstanceDefinitionId and InstanceDefinitionKey carry the stored link.
        /// </summary>
        [NotMapped]
        public virtual BaseInstanceDefinition InstanceDefinition { get; set; }

        public int SystemProfileId { get; set; }

        [NotMapped]
        public InstanceDiscoveredType DiscoveredType { get; set; }

        /// <summary>
        /// Writing replaces DiscoveredType with a new object, reading fractional numbers as
        /// decimals.
        /// </summary>
        [JsonIgnore]
        public string SerializedDiscoveredType
        {
            get => _serializer.Serialize(DiscoveredType);
            set => DiscoveredType = _serializer.Deserialize<InstanceDiscoveredType>(value,
                new JsonSerializerSettings {FloatParseHandling = FloatParseHandling.Decimal});
        }
    }
}
