/*
 * Shortens a time interval by one second at its end when the AdjustIntervalTime option is set.
 * Other interval kinds, or a disabled option, pass through unchanged. Options are read once in the
 * constructor, so an instance keeps the values it started with.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.Configuration;
using Shared.Services.Constraints;
using System;

namespace Predictor.Services
{
    public class AdjustIntervalService : IAdjustIntervalService
    {
        private readonly PredictorOptions _options;
        private readonly ILogger<AdjustIntervalService> _logger;

        public AdjustIntervalService(IOptionsSnapshot<PredictorOptions> optionsAccessor, ILoggerFactory loggerFactory)
        {
            if (optionsAccessor == null) throw new ArgumentNullException(nameof(optionsAccessor));
            if (loggerFactory == null) throw new ArgumentNullException(nameof(loggerFactory));

            // Value is taken once here, so later option changes do not reach this instance.
            _options = optionsAccessor.Value;
            _logger = loggerFactory.CreateLogger<AdjustIntervalService>();
        }

        public IInterval Apply(IInterval interval)
        {
            _logger.LogTrace($"Applying to interval '{interval}'.");
            if (_options.AdjustIntervalTime)
            {
                // A null interval is not rejected: this pattern test fails and null is returned as
                // given.
                if (interval is TimeInterval timeInterval)
                {
                    _logger.LogTrace("Adjust interval enabled.  Subtracting 1 second from end time.");
                    // Builds a new object rather than changing the caller's interval; for example,
                    // an end of 10:00:00 becomes 09:59:59.
                    return new TimeInterval
                    {
                        StartTime = timeInterval.StartTime,
                        EndTime = timeInterval.EndTime.Subtract(TimeSpan.FromSeconds(1))
                    };
                }
            }
            return interval;
        }
    }
}
