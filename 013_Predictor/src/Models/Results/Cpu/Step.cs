/*
 * One CPU result step: its number, written to JSON as step, and per-workload busy values in a list
 * that starts empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Predictor.Models.Results.Cpu
{
    public class Step
    {
        [JsonProperty("step")]
        public int StepNumber { get; set; }

        public IList<Workload> Workloads { get; set; } = new List<Workload>();
    }
}
