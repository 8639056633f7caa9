/*
 * IO results for one named resource, with busy values per step.
 */
using System.Collections.Generic;
using System.Linq;
using Predictor.Models.Results.Io;
using Newtonsoft.Json;

namespace Predictor.Models.Results
{
    public class IoResult
    {
        public string Name { get; set; }

        /// <summary>
        /// Returns the busy value of the highest-numbered step. For example, steps 1, 3 and 2 with
        /// busy 0.2, 0.5 and 0.7 give 0.5. A null or empty list gives 0.
        /// </summary>
        public decimal Busy => this.Steps?.OrderBy(x => x.StepNumber).LastOrDefault()?.Busy ?? 0;

        [JsonIgnore]
        public int TotalSteps { get; set; }

        public IList<Step> Steps { get; set; } = new List<Step>();
    }
}
