/*
 * Maps a logging LogLevel to a NoteSeverity one to one, except that Critical collapses into Error
 * and None or any unlisted value becomes Info.
 */
using Microsoft.Extensions.Logging;
using Predictor.Models.Results;

namespace Predictor.Extensions
{
	public static class LogLevelExtensions
	{
		public static NoteSeverity ToNoteSeverity(this LogLevel source)
		{
			return source switch
			   {
				   LogLevel.Trace => NoteSeverity.Fine,
				   LogLevel.Debug => NoteSeverity.Debug,
				   LogLevel.Information => NoteSeverity.Info,
				   LogLevel.Warning => NoteSeverity.Warning,
				   LogLevel.Error => NoteSeverity.Error,
				   LogLevel.Critical => NoteSeverity.Error,
				   _ => NoteSeverity.Info
			   };

		}
	}
}
