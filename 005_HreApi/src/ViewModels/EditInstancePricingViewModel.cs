/*
 * Input model for creating or editing an instance price: attributes bound each field, and Validate
 * adds one more rule for the label.
 */
using Core.Attributes;
using Hre.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Hre.Api.ViewModels
{
    public class EditInstancePricingViewModel : IValidatableObject
    {
        [Required]
        [Core.Attributes.Range(0, Int32.MaxValue)]
        public  int Id { get; set; }

        /// <summary>
        /// The pattern allows spaces anywhere in the label, so Validate rejects them separately at
        /// the start and end.
        /// </summary>
        [Required]
        [StringLength(50)]
        [RegularExpression(@"^[0-9a-zA-Z-_. ]*$", ErrorMessage = "This value can only contain alphanumeric characters, dashes, underscores, spaces, and periods.")]
        public string Label { get; set; }

        [ValidValues(new[] { "Physical", "Virtual" }, ErrorMessage = "Invalid value.  Valid values are [Physical, Virtual].")]
        public ProviderType CustomProviderType { get; set; }

        /// <summary>
        /// CPU and memory counts must be at least 1, while Price may be 0.
        /// </summary>
        [Core.Attributes.Range(1, Int32.MaxValue)]
        public int CPUNumber { get; set; }

        [Core.Attributes.Range(1, Int32.MaxValue)]
        public int MemoryNumber { get; set; }

        [Core.Attributes.Range(0d, Int32.MaxValue)]
        public decimal Price { get; set; }

        /// <summary>
        /// Defaults to true when a request leaves it out.
        /// </summary>
        public bool Available { get; set; } = true;

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // For example, "web tier" passes, while " web tier" or "web tier " yields a single
            // error on Label.
            if(Label.StartsWith(" ") || Label.EndsWith(" "))
            {
                yield return new ValidationResult("Leading or trailing spaces are not allowed.", new[] { nameof(Label) });
            }
        }
    }
}
