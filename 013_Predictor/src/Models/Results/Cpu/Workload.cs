/*
 * A workload's name and busy value within one CPU result step.
 */
namespace Predictor.Models.Results.Cpu
{
    public class Workload
    {
        public string Name { get; set; }

        public decimal Busy { get; set; }
    }
}
