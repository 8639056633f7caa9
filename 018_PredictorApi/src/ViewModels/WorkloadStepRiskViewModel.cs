/*
 * Pairs a step number with its optional risk value.
 */
namespace Predictor.Api.ViewModels
{
    public class WorkloadStepRiskViewModel
    {
        public int Step { get; set; }

        public decimal? Risk { get; set; }
    }
}
