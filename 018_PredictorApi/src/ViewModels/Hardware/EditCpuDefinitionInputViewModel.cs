/*
 * Holds and validates input for creating or editing a CPU definition. Attributes cover required
 * fields and ranges, while Validate adds cross-field rules: positive relative performance, one
 * speedup factor per thread, factors increasing by at most 1.0 each step, and MHz required on
 * VMWare. Validate is an iterator, so each rule yields its own result and a single factor can
 * produce several.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Core.Serialization;
using Newtonsoft.Json;
using Predictor.Models.Hardware;

namespace Predictor.Api.ViewModels.Hardware
{
   public class EditCpuDefinitionInputViewModel : IValidatableObject
   {
      [Required]
      public String Name { get; set; }

      [Required]
      [JsonConverter(typeof(StringEnumConverter))]
      public PlatformType? Platform { get; set; }

      [Required]
      [Range(1, 4096)]
      public Int32? TotalCores { get; set; }

      [Required]
      [Range(1, Int32.MaxValue)]
      public Int32? ThreadsPerCore { get; set; }

      [Required]
      public Decimal? RelativePerformance { get; set; }

      [Range(1, Int32.MaxValue)]
      public Int32? MHz { get; set; }

      [Required]
      public ICollection<Decimal> SpeedupFactors { get; set; }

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

         if(SpeedupFactors != null)
         {
            // Runs only when both values are present, since a missing ThreadsPerCore is reported
            // by its Required attribute instead. For example, ThreadsPerCore 2 with three factors
            // fails here.
            if(ThreadsPerCore != null && ThreadsPerCore != SpeedupFactors.Count)
            {
               yield return new ValidationResult(
                  $"Number of '{nameof(SpeedupFactors)}' must match '{nameof(ThreadsPerCore)}'.",
                  new[] { nameof(SpeedupFactors) }
               );
            }

            // current holds the previous factor and stays null until the first one is read, so the
            // lifted comparisons below evaluate false for index 0.
            Decimal? current = null;
            var index = 0;
            foreach(var factor in SpeedupFactors)
            {
               // Only the first factor is sign-checked, and later ones must exceed it under the
               // increasing rule.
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
               // With factors 1.0, 1.2 and 2.5, index 2 fails because 2.5 - 1.2 = 1.3.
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

         // Additional required values for VMWare platform.
         if(Platform == PlatformType.VMWare)
         {
            // MHz carries only a range attribute, so this is where its absence is rejected for
            // VMWare.
            if(MHz == null)
            {
               yield return new ValidationResult(
                  "Required for VMWare platform.",
                  new[] { nameof(MHz) }
               );
            }
         }
      }
   }
}
