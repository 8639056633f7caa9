/*
 * Workload extended with a settable reference to a SolveModelContextSystem.
 */
using Shared.Models;

namespace Predictor.Services.Solve
{
    public class SolveModelContextWorkload : Workload
    {
        public SolveModelContextSystem SourceSystem { get; set; }
    }
}
