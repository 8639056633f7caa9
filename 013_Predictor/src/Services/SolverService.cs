/*
 * Sends a prediction model to a solver over a message queue and turns the reply into a prediction
 * result. SolverService builds a solve request from the model's systems and steps plus calibration
 * settings, serializes it as camel-cased JSON with custom converters, sends it to the configured
 * request queue and deserializes the reply. It then clears notes when logging was explicitly set
 * to None and, on success, fills in missing system ids by matching names against the input model.
 */
namespace Predictor.Services
{
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.Extensions.Options;
    using MqConnector;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    using Extensions;
    using Serialization;
    using Configuration;
    using Models;
    using Models.Results;
    using Requests;

    using Microsoft.Extensions.Logging;
    using System;

    public class SolverService
        : ISolverService
    {
        private readonly IMqService _service;
        private readonly PredictorOptions _options;
        private readonly Core.Serialization.ISerializer _serializer;
        private readonly ILogger<SolverService> _logger;

        public SolverService(
            IMqService service,
            IOptionsSnapshot<PredictorOptions> optionsAccessor,
            Core.Serialization.ISerializer serializer,
            ILoggerFactory loggerFactory)
        {
            if (optionsAccessor == null)
                throw new ArgumentNullException(nameof(optionsAccessor));
            if (loggerFactory == null)
                throw new ArgumentNullException(nameof(loggerFactory));

            this._service = service ?? throw new ArgumentNullException(nameof(service));
            // The options snapshot is read once here, so the queue name stays fixed for this
            // instance's lifetime.
            this._options = optionsAccessor.Value;
            this._serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            this._logger = loggerFactory.CreateLogger<SolverService>();
        }

        public async Task<PredictionResult> SolveAsync(PredictionModel predictionModel, Models.Settings.CalibrationSettings settings, LogLevel? logLevel = null)
        {
            if (predictionModel == null)
                throw new ArgumentNullException(nameof(predictionModel));
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            var request = new SolveModelRequest
            {
                Systems = predictionModel.Systems,
                Steps = predictionModel.Steps,
                CalibrationSettings = settings
            };

            // A null or None level leaves LoggingSettings unset, so the request carries no logging
            // section.
            if (logLevel.HasValue && logLevel.Value != LogLevel.None)
            {
                request.LoggingSettings = new SolveModelRequestLogging { Level = logLevel.Value.ToNoteSeverity() };
            }

            // The converters handle model systems and growth events and write enums as strings,
            // and property names are camel-cased.
            var settings_ = new JsonSerializerSettings();
            settings_.Converters.Add(new PredictionModelSystemJsonConverter());
            settings_.Converters.Add(new PredictionGrowthEventJsonConverter());
            settings_.Converters.Add(new Core.Serialization.StringEnumConverter());
            settings_.ContractResolver = new CamelCasePropertyNamesContractResolver();

            var serialized = await this._serializer.SerializeAsync(request, Formatting.None, settings_);

            var response = await this._service.SendAsync(serialized, this._options.SolverRequestQueue);

            // A null or empty reply yields null rather than an exception, so callers must check
            // for null.
            if (string.IsNullOrEmpty(response))
            {
                this._logger.LogDebug("No response from solver.");
                return null;
            }

            this._logger.LogTrace("Solver response: " + response);

            // Try to get the general response to determine if it was successful or failed.
            var result = await this._serializer.DeserializeAsync<PredictionResult>(response);

            this._logger.LogDebug("Solver returned result for model with status of '" + result.Status + "'.");
            this._logger.LogTrace(response);

            // A null logLevel is not equal to LogLevel.None, so notes are kept when no level was
            // passed; only an explicit None clears them.
            if (logLevel == LogLevel.None)
            {
                result.Notes = null;
            }

            if (result.Succeeded)
            {
                // A succeeded result is treated as a PredictionSuccessResult here.
                foreach (var system in ((PredictionSuccessResult)result).Systems.Where(x => string.IsNullOrEmpty(x.Id)))
                {
                    // Each result system with no id takes the id of the first input system with
                    // the same name. For example, a result system "A" with an empty id gets the id
                    // of input system "A". If no input system has that name, the id becomes null.
                    system.Id = predictionModel.Systems.FirstOrDefault(x => x.Name == system.Name)?.Id;
                }
            }

            return result;
        }
    }
}
