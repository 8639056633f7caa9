/*
 * HAL resource holding a system's id and name besides its links.
 */
using Hal;

namespace Shared.Api.ViewModels.Systems
{
    public class BaseSystemViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
