/*
 * Holds and validates input for creating or editing an Amazon or Azure instance definition, with
 * JSON going through InstanceDefinitionJsonConverter and platform subclasses fixing Platform by
 * overriding it. Validate checks relative performance and the speedup factors with the same rules
 * as the CPU input. Before that, it fills in default factors when none were sent, so validation
 * changes the object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Core.Attributes;
using Newtonsoft.Json;
using Predictor.Api.Serialization;
using Predictor.Models.Hardware;

namespace Predictor.Api.ViewModels.Hardware
{
   [JsonConverter(typeof(InstanceDefinitionJsonConverter))]
   public class EditInstanceDefinitionInputViewModel : IValidatableObject
   {
      [Required]
      public String Name { get; set; }

      /// <summary>
      /// Platform has no setter, so its value comes only from the getter a subclass overrides.
      /// </summary>
      [ValidValues(
         "Amazon", "Azure",
         ErrorMessage = "Invalid value.  Valid values are [Amazon, Azure]."
      )]
      public virtual PlatformType Platform { get; }

      /// <summary>
      /// Non-nullable with a default of 2, so an omitted value keeps 2 rather than failing
      /// validation.
      /// </summary>
      [Core.Attributes.Range(1, Int32.MaxValue)]
      public Int32 ThreadsPerCore { get; set; } = 2;

      [Required]
      [Core.Attributes.Range(1, 4096)]
      public Int32? VCpus { get; set; }

      [Required]
      [Core.Attributes.Range(0, Int32.MaxValue)]
      public Decimal? TransferRate { get; set; }

      [Required]
      public Decimal? RelativePerformance { get; set; }

      [Required]
      public Decimal? Memory { get; set; }

      public ICollection<Decimal> SpeedupFactors { get; set; }

      public Boolean IsCurrent { get; set; } = true;

      /// <summary>
      /// Determines whether the specified object is valid.
      /// </summary>
      /// <returns>
      /// A collection that holds failed-validation information.
      /// </returns>
      /// <param name="validationContext">The validation context.</param>
      public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
      {
         if(RelativePerformance != null && RelativePerformance <= 0)
         {
            yield return new ValidationResult(
               "Value must be greater than zero.",
               new[] { nameof(RelativePerformance) }
            );
         }

         if(SpeedupFactors == null)
         {
            // Because Validate is an iterator, this default is assigned only once enumeration
            // reaches here, and ThreadsPerCore is reset to 2 to match, overriding any value sent.
            SpeedupFactors = new List<Decimal> { 1.0m, 1.2m };
            ThreadsPerCore = SpeedupFactors.Count;
         }

         // SpeedupFactors is never null here, so the count is always compared; for example,
         // ThreadsPerCore 4 with two factors fails.
         if(ThreadsPerCore != SpeedupFactors.Count)
         {
            yield return new ValidationResult(
               $"Number of '{nameof(SpeedupFactors)}' must match '{nameof(ThreadsPerCore)}'.",
               new[] { nameof(SpeedupFactors) }
            );
         }

         // current tracks the previous factor and is null for index 0, making the increase checks
         // false there.
         Decimal? current = null;
         var index = 0;
         foreach(var factor in SpeedupFactors)
         {
            if(current == null && factor < 0)
            {
               yield return new ValidationResult(
                  $"Speedup factor must be greater than 0.",
                  new[] { $"{nameof(SpeedupFactors)}[{index}]" }
               );
            }
            if(factor <= current)
            {
               yield return new ValidationResult(
                  $"Speedup factors must be increasing.",
                  new[] { $"{nameof(SpeedupFactors)}[{index}]" }
               );
            }
            if(factor - current > 1)
            {
               yield return new ValidationResult(
                  $"Speedup factor increase cannot be greater than 1.0.",
                  new[] { $"{nameof(SpeedupFactors)}[{index}]" }
               );
            }
            current = factor;
            index++;
         }
      }
   }
}
