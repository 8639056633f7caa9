/*
 * Turns interval constraints into a single interval, requiring exactly one of an explicit Interval
 * or a Back offset in seconds.
 */
using System;
using Shared.Services.Constraints;

namespace Shared.Services.Validation
{
	public class IntervalValidator : IIntervalValidator
	{
		public IInterval GetAndValidateInterval(IIntervalDataConstraints constraints)
		{
			if (constraints == null)
			{
				throw new ArgumentNullException(nameof(constraints));
			}

			if (!constraints.Back.HasValue && constraints.Interval == null)
			{
				throw new ArgumentException("Parameter 'constraints.Interval' or 'constraints.Back' must be specified.");
			}

			if (constraints.Back.HasValue)
			{
				if (constraints.Interval != null)
				{
					throw new ArgumentException("Parameter 'constraints.Interval' cannot be used with parameter 'constraints.Back'.");
				}

				// Back counts seconds ending now in UTC: with Back = 3600 and now 12:00, the
				// interval runs from 11:00 to 12:00.
				var time = DateTimeOffset.UtcNow;
				return new TimeInterval
				{
					StartTime = time.Subtract(TimeSpan.FromSeconds(constraints.Back.Value)),
					EndTime = time
				};
			}

			return constraints.Interval;
		}
	}
}
