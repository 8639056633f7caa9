using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Linq;

namespace Core.Extensions
{
	/// <summary>
	/// Provides extensions to the <see cref="ILogger"/> and <see cref="ILoggerFactory"/> interfaces.
	/// </summary>
	public static class LoggerExtensions
	{
		/// <summary>
		/// Logs a Debug Message.
		/// </summary>
		/// <param name="message">The message to log.</param>
		/// <param name="exception">The exception to log.</param>
		public static void LogDebug(this ILogger logger, string message, Exception exception)
		{
			if (logger == null)
				throw new ArgumentNullException("logger");
			// EventId is left at its default. The exception is attached as a structured argument,
			// not folded into the message text.
			logger.LogDebug(default, exception, message);
		}

		/// <summary>
		/// Logs a Debug Message.
		/// </summary>
		/// <param name="message">The message to log.</param>
		/// <param name="errors">The list of errors to log.</param>
		public static void LogDebug(this ILogger logger, string message, IEnumerable errors)
		{
			if (logger == null)
				throw new ArgumentNullException("logger");
			// Each item goes on its own line under the message. The errors argument itself must
			// not be null.
			logger.LogDebug(message + Environment.NewLine + string.Join(Environment.NewLine, errors.Cast<object>().Select(x => x.ToString())));
		}

		/// <summary>
		/// Logs a Error Message.
		/// </summary>
		/// <param name="message">The message to log.</param>
		/// <param name="exception">The exception to log.</param>
		public static void LogError(this ILogger logger, string message, Exception exception)
		{
			if (logger == null)
				throw new ArgumentNullException("logger");
			// Same shape as the Debug overload: default EventId and the exception attached.
			logger.LogError(default, exception, message);
		}
	}
}
