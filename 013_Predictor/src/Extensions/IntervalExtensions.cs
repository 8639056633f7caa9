/*
 * Reads the start and end times from an IInterval, supporting only TimeInterval. A null interval
 * throws ArgumentNullException and any other implementation throws NotSupportedException, so
 * callers must pass time-based intervals.
 */
using Shared.Services.Constraints;
using System;

namespace Predictor.Extensions
{
	public static class IntervalExtensions
	{
		public static DateTimeOffset GetStartTime(this IInterval source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (source is TimeInterval timeInterval)
			{
				return timeInterval.StartTime;
			}

			throw new NotSupportedException();
		}

		public static DateTimeOffset GetEndTime(this IInterval source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (source is TimeInterval timeInterval)
			{
				return timeInterval.EndTime;
			}

			throw new NotSupportedException();
		}
	}
}
