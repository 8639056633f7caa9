/*
 * Int-keyed disk entry in a system profile, with a name, a server count and an optional disk
 * definition key. The definition object and discovered vendor and product are unmapped. The
 * discovered type is stored as text through SerializedDiscoveredType, using the serializer picked
 * at construction.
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
    public class SystemDiskProfile : GenericEntity<int>
    {
        private readonly ISerializer _serializer;

        public SystemDiskProfile() : this(null)
        {
        }

        /// <summary>
        /// A null serializer, which the parameterless constructor passes, falls back to the JSON
        /// serializer.
        /// </summary>
        public SystemDiskProfile(ISerializer serializer)
        {
            _serializer = serializer ?? new Core.Serialization.JsonSerializer();
        }

        public string Name { get; set; }

        public long? DiskDefinitionId { get; set; }
        public virtual DiskDefinitionKey DiskDefinitionKey { get; set; }

        /// <summary>
        /// Unmapped: only DiskDefinitionId and its key are stored for this link.
        /// </summary>
        [NotMapped]
        public virtual BaseDiskDefinition DiskDefinition { get; set; }

        public int SystemProfileId { get; set; }
        public virtual SystemProfile SystemProfile { get; set; }

        public int Servers { get; set; }

        [NotMapped]
        public DiskDiscoveredType DiscoveredType { get; set; }

        /// <summary>
        /// Writing swaps in a newly built DiscoveredType, parsing fractional numbers as decimals.
        /// </summary>
        [JsonIgnore]
        public string SerializedDiscoveredType
        {
            get => _serializer.Serialize(DiscoveredType);
            set => DiscoveredType = _serializer.Deserialize<DiskDiscoveredType>(value,
                new JsonSerializerSettings {FloatParseHandling = FloatParseHandling.Decimal});
        }
    }
}
