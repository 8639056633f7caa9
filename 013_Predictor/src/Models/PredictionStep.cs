/*
 * A numbered step of a prediction that holds a list of events and has its validation done by
 * separately registered step rules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Core.Attributes;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Predictor.Models.Events;
using Predictor.Models.Validation;

namespace Predictor.Models
{
    public class PredictionStep : IValidatableObject
    {
        /* Properties */
        [JsonProperty("stepNumber")]
        [Required]
        [Core.Attributes.Range(1, int.MaxValue)]
        public int Number
        {
            get => _number;
            // Values below 1 throw as soon as they are assigned, for example when a stepNumber of
            // 0 is deserialized, so they never reach attribute validation; the backing field
            // starts at 1.
            set => _number = value < 1 ? throw new ArgumentOutOfRangeException(nameof(value), "Value must be greater than 0") : value;
        }

        [ItemsNotNull]
        public IList<IPredictionEvent> Events { get; set; } = new List<IPredictionEvent>();

        #region Implementation of IValidatableObject

        /// <summary>
        /// Resolves every IStepValidationRule from the context's service provider and yields their
        /// results one after another in the order the provider returns them; with no rules
        /// registered it yields nothing, and no rule runs until the results are enumerated.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            _ = validationContext ?? throw new ArgumentNullException(nameof(validationContext));

            IEnumerable<IStepValidationRule> rules = validationContext.GetServices<IStepValidationRule>();

            foreach (ValidationResult result in rules.SelectMany(x => x.Validate(this, validationContext)))
            {
                yield return result;
            }
        }

        #endregion

        // PRIVATE
        private int _number = 1;
    }
}
