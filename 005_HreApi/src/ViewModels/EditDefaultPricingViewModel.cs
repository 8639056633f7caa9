/*
 * Input model for editing default pricing: attribute checks limit each property on its own, and
 * Validate then ties the label to the provider type.
 */
using Core.Attributes;
using Hre.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Hre.Api.ViewModels
{
    public class EditDefaultPricingViewModel : IValidatableObject
    {
        [Required]
        [ValidValues(new[] { "physical-undefined", "virtual-undefined" }, ErrorMessage = "Invalid value. Valid values are [physical-undefined, virtual-undefined].")]
        public string Label { get; set; }

        /// <summary>
        /// Limited to Physical or Virtual, so Validate below has a matching label rule for each
        /// accepted value.
        /// </summary>
        [ValidValues(new[] { "Physical", "Virtual" }, ErrorMessage = "Invalid value.  Valid values are [Physical, Virtual].")]
        public ProviderType CustomProviderType { get; set; }

        /// <summary>
        /// Prices may be zero but not negative, up to Int32.MaxValue; the same bound applies to
        /// memory price.
        /// </summary>
        [Core.Attributes.Range(0d, Int32.MaxValue)]
        public decimal PricePerCPU { get; set; }

        [Core.Attributes.Range(0d, Int32.MaxValue)]
        public decimal PricePerMemoryGB { get; set; }

        /// <summary>
        /// Yields at most one error, reported on Label: Physical requires "physical-undefined" and
        /// Virtual requires "virtual-undefined". For example, Physical with "virtual-undefined"
        /// passes the ValidValues check above but fails here.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if(CustomProviderType == ProviderType.Physical && Label != "physical-undefined")
            {
                yield return new ValidationResult("The label for custom provider type of Physical should be physical-undefined", new[] { nameof(Label) });
            }
            if(CustomProviderType == ProviderType.Virtual && Label != "virtual-undefined")
            {
                yield return new ValidationResult("The label for custom provider type of Virtual should be virtual-undefined", new[] { nameof(Label) });
            }
        }
    }
}
