using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Predictor.Models.Hardware;

namespace Predictor.Api.ViewModels.Hardware
{
   /// <summary>
   /// Input for editing a storage controller. Overhead and TransferRate are nullable so that
   /// [Required] rejects a request that omits them.
   /// </summary>
   public class EditControllerDefinitionInputViewModel
   {
      [Required]
      public String Name { get; set; }

      /// <summary>
      /// The controller overhead.
      /// </summary>
      [Required]
      public Decimal? Overhead { get; set; }

      /// <summary>
      /// The controller transfer rate.
      /// </summary>
      [Required]
      public Decimal? TransferRate { get; set; }

      /// <summary>
      /// Platform of controller.
      /// </summary>
      [Required]
      [JsonProperty(Required = Required.Always)]
      [JsonConverter(typeof(StringEnumConverter))]
      public PlatformType Platform { get; set; }
   }
}
