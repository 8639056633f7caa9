/*
 * Summarizes speedup-factor data by threads per core as a HAL Resource.
 */
using Hal;

namespace Predictor.Api.ViewModels.Systems
{
    public class SpeedupFactorThreadOverviewViewModel : Resource
    {
		public int ThreadsPerCore { get; set; }
    }
}
