/*
 * Provider kinds whose EnumMember values are "GENERIC", "AWS" and "AZURE" for serializers that
 * honour them.
 */
namespace Hre.Models
{
    using System.Runtime.Serialization;

    public enum ProviderType
    {
        [EnumMember(Value = "GENERIC")]
        Generic,
        [EnumMember(Value = "AWS")]
        AmazonWeb,
        [EnumMember(Value = "AZURE")]
        Azure
    }
}
