/*
 * Holds a disk's hardware definition, whose serialized fields depend on the disk type through
 * Json.NET's ShouldSerialize naming convention.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Hardware
{
    public class DiskDefinition : HardwareDefinition
    {
        /// <summary>
        /// Type itself is not serialized; Rotational exposes whether it is the rotational kind.
        /// </summary>
        [JsonIgnore]
        public DiskType Type { get; set; }

        public bool Rotational => Type == DiskType.Rotational;

        public decimal TransferRate { get; set; }

        public decimal Overhead { get; set; }

        public decimal SeekTime { get; set; }

        [JsonProperty("RevPerMin")]
        public decimal? Rpm { get; set; }

        public decimal? CacheHitRate { get; set; }

        public bool? Slip { get; set; }
        
        public bool? UserChangeCache { get; set; }
        
        /// <summary>
        /// Json.NET finds these methods by name. Rpm, seek time, cache hit rate, slip and user
        /// cache change are written only for rotational disks, and overhead only for solid state,
        /// so any other type writes neither group.
        /// </summary>
        public bool ShouldSerializeRpm()
        {
            return Type == DiskType.Rotational;
        }

        public bool ShouldSerializeSeekTime()
        {
            return Type == DiskType.Rotational;
        }

        public bool ShouldSerializeOverhead()
        {
            return Type == DiskType.SolidState;
        }

        public bool ShouldSerializeCacheHitRate()
        {
            return Type == DiskType.Rotational;
        }

        public bool ShouldSerializeSlip()
        {
            return Type == DiskType.Rotational;
        }

        public bool ShouldSerializeUserChangeCache()
        {
            return Type == DiskType.Rotational;
        }
    }
}
