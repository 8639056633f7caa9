/*
 * Holds input for creating or editing a disk definition, read from JSON through
 * DiskDefinitionJsonConverter.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Predictor.Api.Serialization;
using Predictor.Models.Hardware;

namespace Predictor.Api.ViewModels.Hardware
{
   [JsonConverter(typeof(DiskDefinitionJsonConverter))]
   public class EditDiskDefinitionInputViewModel
   {
      [Required]
      public String Name { get; set; }

      /// <summary>
      /// Written and read as the enum name by StringEnumConverter.
      /// </summary>
      [JsonConverter(typeof(StringEnumConverter))]
      [Required]
      public PlatformType? Platform { get; set; }

      /// <summary>
      /// The seek time.
      /// </summary>
      [Required]
      public Decimal? SeekTime { get; set; }

      /// <summary>
      /// The transfer rate.
      /// </summary>
      [Required]
      public Decimal? TransferRate { get; set; }

      /// <summary>
      /// Nullable so a missing value is caught by Required instead of defaulting to false.
      /// </summary>
      [Required]
      public Boolean? Rotational { get; set; }
   }
}
