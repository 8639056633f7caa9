/*
 * Holds a CPU's hardware definition. Several properties use other JSON names, such as CpuCores for
 * TotalCores and Megahertz for MHz.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Predictor.Models.Hardware
{
    public class CpuDefinition : HardwareDefinition
    {
        [JsonProperty("CpuCores")]
        public int TotalCores { get; set; }

        [JsonProperty("CpuThreads")]
        public int ThreadsPerCore { get; set; }

        [JsonProperty("Megahertz")]
        public int MHz { get; set; }

        public decimal RelativePerformance { get; set; }

        /// <summary>
        /// The factor list starts empty instead of null.
        /// </summary>
        public IList<decimal> SpeedupFactors { get; set; } = new List<decimal>();
    }
}
