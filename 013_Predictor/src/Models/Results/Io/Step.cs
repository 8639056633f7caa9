/*
 * One IO result step: its number, written to JSON as step, and a busy value.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Results.Io
{
    public class Step
    {
        [JsonProperty("step")]
        public int StepNumber { get; set; }

        public decimal Busy { get; set; }
    }
}
