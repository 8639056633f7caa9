/*
 * Results for one workload: its name, one advice object, and projection steps in a list that
 * starts empty. TotalProjections is excluded from JSON.
 */
using System.Collections.Generic;
using Predictor.Models.Results.Workload;
using Predictor.Models.Results.Workload.Advice;
using Newtonsoft.Json;

namespace Predictor.Models.Results
{
    public class WorkloadResult
    {
        public string Name { get; set; }

        [JsonIgnore]
        public int TotalProjections { get; set; }

        public BaseAdvice Advice { get; set; }

        public IList<Step> Projections { get; set; } = new List<Step>();
    }
}
