using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Predictor.Api.ViewModels.Hardware
{
   /// <summary>
   /// Rotational disk input adds cache hit rate and rotation speed. Both are nullable so that
   /// omitting either fails [Required].
   /// </summary>
   public class EditRotationalDiskDefinitionInputViewModel : EditDiskDefinitionInputViewModel
   {
      /// <summary>
      /// The percentage of time (as a value between 0.0 - 1.0) a read request
      /// results in a cache hit. Usually associated with a controller
      /// definition, an input value above 0.0 is required for controller-less
      /// and cache-enabled storage devices.
      /// </summary>
      [Required]
      public Decimal? CacheHitRate { get; set; }

      /// <summary>
      /// Rotations per minute.
      /// </summary>
      [Required]
      public Decimal? Rpm { get; set; }
   }
}
