/*
 * HAL resource exposing a group's name, marked with the Sanitize attribute.
 */
using Hal;
using Core.Attributes;

namespace Shared.Api.ViewModels.Systems
{
    public class SystemGroupOverviewViewModel : Resource
    {
        [Sanitize]
        public string Name { get; set; }
    }
}
