/*
 * Whether a provider is physical or virtual, serialized through a string converter.
 */
using Core.Serialization;
using Newtonsoft.Json;

namespace Hre.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ProviderType
    {
        Physical,
        Virtual
    }
}
