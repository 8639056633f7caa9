/*
 * Input for a solve request: the systems to model, the prediction steps, calibration settings and
 * the severity level used for logging.
 */
using Predictor.Models;
using Predictor.Models.Results;
using Predictor.Models.Settings;
using System.Collections.Generic;

namespace Predictor.Services.Requests
{
    public class SolveModelRequest
    {
        public IList<PredictionModelSystem> Systems { get; set; } = new List<PredictionModelSystem>();
        public IList<PredictionStep> Steps { get; set; } = new List<PredictionStep>();
        /// <summary>
        /// One more than the step count, so a null or empty Steps list still gives 1, and three
        /// steps give 4.
        /// </summary>
        public int NumberOfSteps => (Steps?.Count ?? 0) + 1;
        public CalibrationSettings CalibrationSettings { get; set; }
        public SolveModelRequestLogging LoggingSettings { get; set; }
    }

    public class SolveModelRequestLogging
    {
        public NoteSeverity Level { get; set; } 
    }
}
