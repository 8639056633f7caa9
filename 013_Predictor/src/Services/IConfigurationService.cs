/*
 * Reads calibration settings and saves them; saving reports success or failure through a Result.
 */
using System.Threading.Tasks;
using Core;
using Predictor.Models.Settings;

namespace Predictor.Services {
    public interface IConfigurationService {
        Task<CalibrationSettings> GetCalibrationSettingsAsync();
        Task<Result> SaveCalibrationSettingsAsync(CalibrationSettings settings);
    }
}
