/*
 * Int-keyed CPU entry of a system profile with an optional CPU definition key. The definition
 * object and the discovered CPU details are unmapped. The details are kept as text through
 * SerializedDiscoveredType, using the constructor's serializer.
 */
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Core.EntityFramework.Entities;
using Core.Serialization;

namespace Predictor.EntityFramework.Entities.Profile
{
    public class SystemCpuProfile : GenericEntity<int>
    {
        private readonly ISerializer _serializer;

        public SystemCpuProfile() : this(null)
        {
        }

        /// <summary>
        /// With no serializer given, as from the parameterless constructor, the JSON serializer is
        /// used.
        /// </summary>
        public SystemCpuProfile(ISerializer serializer)
        {
            _serializer = serializer ?? new Core.Serialization.JsonSerializer();
        }

        public long? CpuDefinitionId { get; set; }
        public virtual CpuDefinitionKey CpuDefinitionKey { get; set; }

        /// <summary>
        /// Not mapped; CpuDefinitionId and CpuDefinitionKey carry the stored link.
        /// </summary>
        [NotMapped]
        public virtual BaseCpuDefinition CpuDefinition { get; set; }

        public int SystemProfileId { get; set; }

        [NotMapped]
        public CpuDiscoveredType DiscoveredType { get; set; }

        /// <summary>
        /// Reading serializes DiscoveredType; writing rebuilds it, reading fractional numbers as
        /// decimals.
        /// </summary>
        [JsonIgnore]
        public string SerializedDiscoveredType
        {
            get => _serializer.Serialize(DiscoveredType);
            set => DiscoveredType = _serializer.Deserialize<CpuDiscoveredType>(value,
                new JsonSerializerSettings {FloatParseHandling = FloatParseHandling.Decimal});
        }
    }
}
