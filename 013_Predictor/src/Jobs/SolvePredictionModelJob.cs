/*
 * Hangfire job that solves the model of one stored prediction and saves the outcome on it. It
 * loads the prediction, builds its model, and replaces each model system with a
 * PredictionSystemProfile that pairs it with its stored profile. It then loads calibration
 * settings, runs the solver and saves the result, checking for cancellation between steps. A model
 * rejected as invalid is saved as an InvalidModelPredictionFailureResult and ends the job without
 * solving. Cancellation deletes the prediction and rethrows.
 */
using Core;
using Core.Exceptions;
using Core.Extensions;
using Extensions.Hangfire.Filters;
using Hangfire;
using Hangfire.Console;
using Hangfire.Server;
using Microsoft.Extensions.Logging;
using Predictor.Models;
using Predictor.Models.Events;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using Predictor.Models.Results;
using Predictor.Models.Validation;
using Predictor.Services;
using Predictor.Stores;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Predictor.Jobs
{
	[Retention]
	[AutomaticRetry(Attempts = 0)]
	public class SolvePredictionModelJob
	{
		public SolvePredictionModelJob(
			IPredictionService predictionService,
			ISolverService solverService,
			IConfigurationService configurationService,
			ISystemProfileStore systemProfileStore)
		{
			this._predictionService = predictionService ?? throw new ArgumentNullException(nameof(predictionService));
			this._solverService = solverService ?? throw new ArgumentNullException(nameof(solverService));
			this._configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
			this._systemProfileStore = systemProfileStore ?? throw new ArgumentNullException(nameof(systemProfileStore));
		}

		public string Name
		{
			get { return "Solve Prediction Model"; }
		}

		/// <summary>
		/// Runs without a log level, passing null through to the solver.
		/// </summary>
		public Task ExecuteAsync(int predictionId, PerformContext context)
		{
			return ExecuteAsync(predictionId, null, context);
		}

		public async Task ExecuteAsync(int predictionId, LogLevel? logLevel, PerformContext? context)
		{
			try
			{
				if (context is null)
				{
					throw new ArgumentNullException(nameof(context));
				}

				context.CancellationToken.ThrowIfCancellationRequested();

				var prediction = await _predictionService.FindByIdAsync(predictionId);

				if (prediction is null)
				{
					context.WriteLine($"Failed to load prediction '{predictionId}'.");
					throw new NotFoundException($"Could not find prediction '{predictionId}'.");
				}

				context.CancellationToken.ThrowIfCancellationRequested();

				try
				{
					var builtResult = await this._predictionService.ConstructModelAsync(prediction);

					if (!builtResult.Succeeded)
					{
						context.WriteLine($"Failed to construct model for prediction '{predictionId}'.");
						// Thrown inside the try so that an InvalidModelException from a failed
						// build lands in the catch below; any other exception type escapes the
						// job.
						throw builtResult.Exception();
					}
				}
				catch (InvalidModelException x)
				{
					context.WriteLine("The built model is invalid.");

					// Stores the reason and validation results on the prediction, so the job ends
					// normally unless saving fails.
					prediction.Result = new InvalidModelPredictionFailureResult()
					{
						Status = "Invalid Model",
						Reason = x.Message,
						Results = x.Results,
					};

					var updated = await this._predictionService.UpdateAsync(prediction);

					if (!updated.Succeeded)
					{
						context.WriteLine("Failed to save results.");
					}

					updated.ThrowOnFailure();
					return;
				}

				context.CancellationToken.ThrowIfCancellationRequested();

				// Uses an index loop because each element is replaced in place, which a foreach
				// could not do. A profile lookup failure is written to the console and rethrown,
				// which stops the job before solving.
				for (int i = 0; i < prediction.Model.Systems.Count; i++)
				{
					var system = prediction.Model.Systems[i];

					try
					{
						context.WriteLine("Getting system profile for system '" + system.Id + "'.");
						var profile = await _systemProfileStore.FindBySystemIdAsync(system.Id);
						context.WriteLine("Successfully retrieved profile for system '" + system.Id + "'.");

						context.WriteLine("Setting profile for system '" + system.Id + "'.");
						prediction.Model.Systems[i] = new PredictionSystemProfile(system, profile);
					}
					catch (Exception)
					{
						context.WriteLine("Failed to retrieve profile for system '" + system.Id + "'.");
						throw;
					}
				}

				context.CancellationToken.ThrowIfCancellationRequested();
				context.WriteLine("Loading calibration settings.");
				var calibrationSettings = await _configurationService.GetCalibrationSettingsAsync();

				context.CancellationToken.ThrowIfCancellationRequested();
				context.WriteLine("Solving model.");
				var result = await this._solverService.SolveAsync(prediction.Model, calibrationSettings, logLevel);

				if(result is null)
				{
					context.WriteLine("Failed to get result from solver.");
					throw new Exception("No response from solver.");
				}

				context.WriteLine("Solving model complete.");
				context.WriteLine(result.Succeeded ? "Successfully solved model." : "Failed to solve model.");

				context.CancellationToken.ThrowIfCancellationRequested();
				context.WriteLine("Saving results.");
				// The result is saved whether or not the solve succeeded; only a null result or a
				// failed save makes the job throw.
				prediction.Result = result;
				var saved = await this._predictionService.UpdateAsync(prediction);

				if (!saved.Succeeded)
				{
					context.WriteLine("Failed to save results.");
				}

				saved.ThrowOnFailure();
				context.WriteLine("Saving results complete.");
				context.CancellationToken.ThrowIfCancellationRequested();
			}
			catch (OperationCanceledException)
			{
				context.WriteLine("Job cancelling.");
				// Cancellation at any checkpoint removes the prediction before the exception is
				// rethrown; a failed delete is only written to the console.
				var deleted = await this._predictionService.DeleteByIdAsync(predictionId);
				context.WriteLine(deleted.Succeeded ? "Prediction deleted." : $"Prediction could not be deleted. {deleted.Exception()}");
				throw;
			}
		}

		private readonly IPredictionService _predictionService;
		private readonly ISolverService _solverService;
		private readonly IConfigurationService _configurationService;
		private readonly ISystemProfileStore _systemProfileStore;
	}
}
