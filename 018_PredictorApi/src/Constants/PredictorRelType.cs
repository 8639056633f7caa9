/*
 * Holds the link relation and collection names for the predictor's system resources as constants.
 * Each value is spelled exactly like its constant, so the identifier and its text match.
 */
namespace Predictor.Api.Constants
{
    /// <summary>
    /// Link relations and collection names of the predictor's system resources.
    /// </summary>
    public static class PredictorRelType
    {
        public const string DefaultTimePeriod = "DefaultTimePeriod";
        public const string Groups = "Groups";
        public const string Platforms = "Platforms";
        public const string Risk = "Risk";
        public const string SpeedupFactors = "SpeedupFactors";
        public const string Systems = "Systems";
        public const string Threads = "Threads";
        public const string Throughput = "Throughput";
        public const string Workloads = "Workloads";
    }
}
