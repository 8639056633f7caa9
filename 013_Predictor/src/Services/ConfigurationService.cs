using Microsoft.Extensions.Logging;
using Predictor.Models.Settings;
using Predictor.Stores;
using System;
using System.Threading.Tasks;

namespace Predictor.Services
{
    /// <summary>
    /// Defines a type for communicating with the configuration settings for the environment.
    /// </summary>
    public class ConfigurationService : IConfigurationService
    {
        /// <summary>
        /// Defines a type for communicating and interacting about settings with the Predictor database.
        /// </summary>
        private readonly ISettingsStore _settingsStore;

        /// <summary>
        /// Defines a type for logging messages.
        /// </summary>
        private readonly ILogger<ConfigurationService> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationService"/> type.
        /// </summary>
        /// <param name="settingsStore">
        ///     Defines a type for communicating and interacting about settings with the Predictor database.
        /// </param>
        /// <param name="loggerFactory">
        ///     Defines a type for logging messages.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///    Argument 'settingsStore' or 'loggerFactory' is null.
        /// </exception>
        public ConfigurationService(ISettingsStore settingsStore, ILoggerFactory loggerFactory)
        {
            _settingsStore = settingsStore ?? throw new ArgumentNullException(nameof(settingsStore));
            _logger = loggerFactory?.CreateLogger<ConfigurationService>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// This never returns null. When the store has nothing, a new CalibrationSettings with its
        /// own defaults is returned, and it is not written back to the store.
        /// </summary>
        public async Task<CalibrationSettings> GetCalibrationSettingsAsync()
        {
            _logger.LogTrace("Getting calibration settings.");

            var results = await _settingsStore.GetCalibrationSettingsAsync();
            if (results == null)
            {
                _logger.LogDebug("No calibration settings returned from store.  Returning default calibration settings.");
                return new CalibrationSettings();
            }

            _logger.LogTrace("Calibration settings returned from store.");
            return results;
        }

        /// <summary>
        /// The trace is written before the null check, so it appears even for calls that then
        /// throw. The store's Result is passed through unchanged.
        /// </summary>
        public Task<Core.Result> SaveCalibrationSettingsAsync(CalibrationSettings settings)
        {
            _logger.LogTrace("Saving calibration settings.");

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            return _settingsStore.SaveCalibrationSettingsAsync(settings);
        }
    }
}
