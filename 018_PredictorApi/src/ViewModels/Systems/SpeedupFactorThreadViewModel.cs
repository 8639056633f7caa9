/*
 * Adds the speedup factor values to the threads-per-core overview; the list has no default.
 */
using System.Collections.Generic;

namespace Predictor.Api.ViewModels.Systems
{
    public class SpeedupFactorThreadViewModel : SpeedupFactorThreadOverviewViewModel
    {
        public ICollection<decimal> SpeedupFactors { get; set; }
    }
}
