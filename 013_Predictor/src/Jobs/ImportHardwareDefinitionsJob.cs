/*
 * Hangfire job that imports hardware definitions from a fixed file resolved through the injected
 * IFileProvider. ExecuteAsync checks for cancellation between steps. It fails with
 * FileNotFoundException when the file is absent and with FormatException when the text is empty or
 * whitespace. Otherwise it passes the whole text to the hardware definition service and throws if
 * that import reports failure. Progress and errors go both to the logger and to the Hangfire
 * console.
 */
using Hangfire;
using Hangfire.Console;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Server;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Predictor.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using static Core.Extensions.ResultExtensions;

namespace Predictor.Jobs
{
	/// <summary>
	/// Hangfire does not retry a failed run, so it must be started again.
	/// </summary>
	[AutomaticRetry(Attempts = 0)]
	public class ImportHardwareDefinitionsJob :
		IJob
	{
		public ImportHardwareDefinitionsJob(
			IHardwareDefinitionService hardwareService,
			IFileProvider fileProvider,
			ILoggerFactory loggerFactory)
		{
			if (loggerFactory is null)
			{
				throw new ArgumentNullException(nameof(loggerFactory));
			}

			this.HardwareService = hardwareService ?? throw new ArgumentNullException(nameof(hardwareService));
			this.FileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
			this.Logger = loggerFactory.CreateLogger<ImportHardwareDefinitionsJob>();
		}

		public string Name
		{
			get { return "Import Hardware Definitions"; }
		}

		protected readonly IHardwareDefinitionService HardwareService;
		protected readonly IFileProvider FileProvider;
		protected readonly ILogger<ImportHardwareDefinitionsJob> Logger;

		/// <summary>
		/// Looked up relative to the root of FileProvider.
		/// </summary>
		protected const string HardwareDefinitionFileName = "tq.tqm";

		public virtual async Task ExecuteAsync(PerformContext context)
		{
			context.CancellationToken.ThrowIfCancellationRequested();
			var hardwareDefinitionFile = this.FileProvider.GetFileInfo(HardwareDefinitionFileName);

			if (!hardwareDefinitionFile.Exists)
			{
				this.Logger.LogError("Hardware definition file does not exist.");
				this.Logger.LogDebug("File not found at '" + hardwareDefinitionFile.PhysicalPath + "'.");
				context.WriteLine("Hardware definition file does not exist.");
				throw new FileNotFoundException("Hardware Definition file was not found.");
			}

			context.CancellationToken.ThrowIfCancellationRequested();
			string fileContents;

			using(var inputStream = hardwareDefinitionFile.CreateReadStream())
			{
				using (var reader = this.InvokeCreateTextReader(inputStream))
				{
					context.WriteLine("Reading hardware definition file.");
					fileContents = await reader.ReadToEndAsync();
				}
			}
			context.CancellationToken.ThrowIfCancellationRequested();

			if (string.IsNullOrWhiteSpace(fileContents))
			{
				this.Logger.LogError("Hardware definition file is empty.");
				context.WriteLine("Hardware definition file is empty.");
				throw new FormatException("Hardware Definition file is empty.");
			}

			(await this.HardwareService.ImportDefinitionsAsync(fileContents)).ThrowOnFailure();
			context.WriteLine("Hardware definitions successfully imported.");
		}

		/// <summary>
		/// Overridable point for how the file stream is read. The default StreamReader detects the
		/// encoding from a byte order mark and otherwise reads UTF-8.
		/// </summary>
		protected virtual TextReader InvokeCreateTextReader(Stream stream)
		{
			return new StreamReader(stream);
		}
	}
}
