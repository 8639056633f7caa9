/*
 * Predictor settings layered on the shared analytic options, each with a default except FileCache.
 * When FileCache is empty, the registered file provider falls back to the content root's Files
 * folder.
 */
using Shared.Configuration;

namespace Predictor.Configuration
{
    public class PredictorOptions : AnalyticOptions
    {
        public string SolverRequestQueue { get; set; } = "solverQueue";
        public bool AdjustIntervalTime { get; set; } = true;
        public string AnalyticDiscoverInterval { get; set; } = "Last 7 Days";
        public string FileCache { get; set; }
        public int AnalyticModelInputTimeout { get; set; } = 1_800_000;
        public int DemandPlanDefaultGroupInterval { get; set; } = 1_440; // default: 1 day
        public bool FilterAutoSizeTransferRate { get; set; } = true;
    }
}
