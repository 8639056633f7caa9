/*
 * Seeds default calibration settings when the database version is below 2.5.0. The settings are
 * created through the settings store only if none exist yet. Failures are logged rather than
 * thrown, so a seeding error doesn't stop the caller.
 */
using System;
using System.Threading.Tasks;
using Core.Extensions;
using Microsoft.Extensions.Logging;
using Predictor.Stores;
using Core.EntityFramework.Services;
using Predictor.Models.Settings;


namespace Predictor.EntityFramework.Seeders
{
    public class SettingsSeeder : IContextSeeder
    {
        
        private readonly ISettingsStore _store;
        private readonly ILogger<SettingsSeeder> _logger;

        #region Constructors

        /// <summary>
        /// Both dependencies are required. A null logger factory is checked first, then a null
        /// store, and either throws ArgumentNullException.
        /// </summary>
        public SettingsSeeder(ISettingsStore store,
                               ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null)
                throw new ArgumentNullException(nameof(loggerFactory));

            this._store = store ?? throw new ArgumentNullException(nameof(store));
            this._logger = loggerFactory.CreateLogger<SettingsSeeder>();
        }
        #endregion

        public async Task SeedDataAsync(Version dbVersion)
        {
            try
            {
                // Add default settings
                if (dbVersion < new Version(2, 5, 0))
                {
                    // Existing settings are kept, because defaults are written only when the store
                    // returns null.
                    if ((await this._store.GetCalibrationSettingsAsync()) == null)
                    {
                        this._logger.LogDebug("Creating default calibration settings.");
                        var settings = new CalibrationSettings();
                        var result = await this._store.SaveCalibrationSettingsAsync(settings);
                        // A failed save is logged, not retried or thrown.
                        if (result.Succeeded == true)
                            this._logger.LogDebug("Successfully created default calibration settings.");
                        else
                            this._logger.LogError("Failed to create default calibration settings.", result.Exception());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the store is caught here, so SeedDataAsync completes normally
                // even when seeding fails.
                this._logger.LogError("Failed to create settings.", ex);
            }
        }
    }
}
