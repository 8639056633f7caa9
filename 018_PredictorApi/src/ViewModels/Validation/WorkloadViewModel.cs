/*
 * Pairs a workload's name with the name of its workload set.
 */
namespace Predictor.Api.ViewModels.Validation
{
    public class WorkloadViewModel
    {
        public string Name { get; set; }

        public string WorkloadSet { get; set; }
    }
}
