/*
 * One system property, held as a name string and a value string.
 */
namespace Shared.Api.ViewModels.Systems
{
    public class SystemPropertyViewModel
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
