/*
 * Run kinds whose EnumMember values are "default" and "setup" for serializers that honour them.
 */
namespace Hre.Models
{
    using System.Runtime.Serialization;

    public enum KpiRunType
    {
        [EnumMember(Value = "default")]
        Default,
        [EnumMember(Value = "setup")]
        Setup
    }
}
