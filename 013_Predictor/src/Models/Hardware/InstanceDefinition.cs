/*
 * Describes a hardware instance for JSON binding, adding CPU, memory and speedup figures to the
 * inherited definition.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Predictor.Models.Hardware
{
    public class InstanceDefinition : HardwareDefinition
    {
        [JsonProperty("Vcpus")]
        public int VCpus { get; set; }

        /// <summary>
        /// Read from the JSON key CpuThreads; stays 2 when that key is absent.
        /// </summary>
        [JsonProperty("CpuThreads")]
        public int ThreadsPerCore { get; set; } = 2;

        public decimal TransferRate { get; set; }

        public decimal RelativePerformance { get; set; }

        public decimal Memory { get; set; }
        
        /// <summary>
        /// Replace makes a JSON list overwrite the default 1.0, 1.2 rather than being appended to
        /// it.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public IList<decimal> SpeedupFactors { get; set; } = new List<decimal>() {
            1.0m, 1.2m
        };
        
        /// <summary>
        /// Skipped by JSON, so it stays true after deserializing.
        /// </summary>
        [JsonIgnore]
        public bool IsCurrent { get; set; } = true;
    }
}
