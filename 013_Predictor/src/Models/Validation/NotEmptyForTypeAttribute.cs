/*
 * Not-empty rule that applies only when the validation context matches the attribute's validation
 * type. In every other context the value passes.
 */
using System.ComponentModel.DataAnnotations;
using Core.Attributes;
using Predictor.Extensions;

namespace Predictor.Models.Validation
{
    public class NotEmptyForTypeAttribute : NotEmptyAttribute
    {
        private readonly ValidationType _type;

        public NotEmptyForTypeAttribute(ValidationType type)
        {
            _type = type;
        }

        /// <summary>
        /// Reports that this check reads the validation context.
        /// </summary>
        public override bool RequiresValidationContext => true;

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // When IsValidationType says the context is of another type, the base not-empty check
            // is skipped, so an empty value still succeeds.
            if (!validationContext.IsValidationType(_type))
            {
                return ValidationResult.Success;
            }

            return base.IsValid(value, validationContext);
        }
    }
}
