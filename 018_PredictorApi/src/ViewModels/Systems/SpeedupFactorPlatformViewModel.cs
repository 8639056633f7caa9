/*
 * Exposes a PlatformType for speedup factors as a HAL Resource, with JSON serialization of
 * Platform handed to StringEnumConverter.
 */
using Core.Serialization;
using Hal;
using Newtonsoft.Json;
using Predictor.Models.Hardware;

namespace Predictor.Api.ViewModels.Systems
{
    public class SpeedupFactorPlatformViewModel : Resource
    {
		[JsonConverter(typeof(StringEnumConverter))]
		public PlatformType Platform { get; set; }
    }
}
