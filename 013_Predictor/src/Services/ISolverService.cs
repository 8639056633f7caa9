/*
 * Declares an asynchronous solve that turns a prediction model and calibration settings into a
 * prediction result, with an optional nullable log level.
 */
using Microsoft.Extensions.Logging;
using Predictor.Models;
using Predictor.Models.Settings;
using System.Threading.Tasks;

namespace Predictor.Services
{
    public interface ISolverService
    {
        Task<PredictionResult> SolveAsync(PredictionModel predictionModel, CalibrationSettings settings, LogLevel? logLevel = default);
    }
}
