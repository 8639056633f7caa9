/*
 * HAL resource for a group, with its name marked by SanitizeAttribute.
 */
using Core.Attributes;
using Hal;

namespace Shared.Api.ViewModels.Metrics
{
    public class GroupViewModel : Resource
    {
        [SanitizeAttribute]
        public string Name { get; set; }
    }
}
