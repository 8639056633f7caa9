/*
 * A label and value pair describing one system property.
 */
namespace Shared.Services.Responses
{
    public class SystemPropertiesResult
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
