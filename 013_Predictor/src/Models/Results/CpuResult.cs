/*
 * CPU results as a list of steps that starts empty. TotalSteps is excluded from JSON.
 */
using System.Collections.Generic;
using Predictor.Models.Results.Cpu;
using Newtonsoft.Json;

namespace Predictor.Models.Results
{
    public class CpuResult
    {
        [JsonIgnore]
        public int TotalSteps { get; set; }

        public IList<Step> Steps { get; set; } = new List<Step>();
    }
}
