/*
 * HAL resource that carries only a name besides the links it inherits.
 */
using Hal;

namespace Shared.Api.ViewModels
{
    public class ResourceViewModel : Resource
    {
        public string Name
        {
            get;
            set;
        }
    }
}
