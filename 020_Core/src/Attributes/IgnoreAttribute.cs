/*
 * Marker attribute with no members, placed on properties.
 */
namespace Core.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class IgnoreAttribute : Attribute
{

}
