/*
 * Checks that each growth event in a prediction step bases its growth on an earlier step, yielding
 * one validation result for each offending event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Predictor.Models.Events;
using Microsoft.Extensions.Logging;

namespace Predictor.Models.Validation
{
    public class BaseGrowthOnStepValidationRule : IStepValidationRule
    {
        private readonly ILogger<BaseGrowthOnStepValidationRule> _logger;

        public BaseGrowthOnStepValidationRule(ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            _logger = loggerFactory.CreateLogger<BaseGrowthOnStepValidationRule>();
        }

        /// <summary>
        /// This method is an iterator, so it runs lazily: even the null check on step throws only
        /// when the caller starts enumerating the results.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(PredictionStep step, ValidationContext validationContext)
        {
            if (step == null)
            {
                throw new ArgumentNullException(nameof(step));
            }

            foreach (var item in step.Events.OfType<GrowthEvent>())
            {
                // Only earlier steps pass. At step 3, a base of 2 passes, while a base of 3 or 4
                // fails.
                if (item.BaseGrowthOnStep >= step.Number)
                {
                    _logger.LogDebug($"Base growth on step value '{item.BaseGrowthOnStep}' must be less than '{step.Number}'.");

                    // The member path uses the event's Order, not its position in the list, so
                    // Order 4 gives Events[4].BaseGrowthOnStep.
                    yield return new ValidationResult(
                        $"Base growth on step value '{item.BaseGrowthOnStep}' must be less than '{step.Number}'.",
                        new[] { $"{nameof(step.Events)}[{item.Order}].{nameof(item.BaseGrowthOnStep)}" });
                }
            }
        }
    }
}
