/*
 * Startup variant of the hardware definition import. It runs the base import and treats an
 * InvalidOperationException as definitions not newer than those already loaded, writing a console
 * note instead of failing. Other errors, such as a missing file, still propagate. Enabled is
 * always true.
 */
using System;
using Hangfire;
using Hangfire.Console;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Server;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Predictor.Services;
using System.Threading.Tasks;

namespace Predictor.Jobs
{
	[AutomaticRetry(Attempts = 0)]
	public class StartupImportHardwareDefinitionsJob :
		ImportHardwareDefinitionsJob,
		IStartupJob
	{
		public StartupImportHardwareDefinitionsJob(
			IHardwareDefinitionService hardwareService,
			IFileProvider fileProvider,
			ILoggerFactory loggerFactory) : base(hardwareService, fileProvider, loggerFactory)
		{
		}

		public override async Task ExecuteAsync(PerformContext context)
		{
			context.CancellationToken.ThrowIfCancellationRequested();
			context.WriteLine("Loading hardware definitions...");

			try
			{
				await base.ExecuteAsync(context);
			}
			catch (InvalidOperationException)
			{
				context.WriteLine("Hardware definitions are not newer than the currently loaded definitions.  No definitions were loaded.");
			}

		}

		public bool Enabled
		{
			get
			{
				return true;
			}
		}
	}
}
