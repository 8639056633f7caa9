/*
 * Abstract base for hardware definition view models, extending Resource with an id, a name, a
 * user-defined flag and a platform serialized as its enum name.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Hal;
using Predictor.Models.Hardware;

namespace Predictor.Api.ViewModels.Hardware
{
   public abstract class HardwareDefinitionViewModel : Resource
   {
      public Int64 Id { get; set; }

      public String Name { get; set; }

      public Boolean UserDefined { get; set; }

      [JsonConverter(typeof(StringEnumConverter))]
      public PlatformType Platform { get; set; }
   }
}
